/*
 * Bundles the game's content libraries and pools behind read-only properties. The main constructor
 * passes every pool except PickupLibrary through its type's Create method and stores the result,
 * while PickupLibrary is stored exactly as given. The copy constructor reads another instance's
 * properties and feeds them back through that same constructor, so the copy's pools also go
 * through Create.
 */
using UnityEngine;

public class GameData
{
    public GameData(GameData gd)
        : this(gd.PickupLibrary, gd.EnemyLibrary, gd.CommonLevels, gd.EliteLevels, gd.EnvironmentPool, gd.CommonMusic, gd.EliteMusic, gd.AmbientMusic, gd.Pilots, gd.Ships)
    {
    }

    public GameData(PickupLibrary pickupLibrary, EnemyLibrary enemyLibrary, LocationPool commonLevels, LocationPool eliteLevels, EnvironmentPool environmentPool, MusicPool commonMusic, MusicPool eliteMusic, MusicPool ambientMusic, PilotPool pilotPool, ShipPool shipPool)
    {
        this.PickupLibrary = pickupLibrary;
        this.EnemyLibrary = EnemyLibrary.Create(enemyLibrary);
        this.CommonLevels = LocationPool.Create(commonLevels);
        this.EliteLevels = LocationPool.Create(eliteLevels);
        this.EnvironmentPool = EnvironmentPool.Create(environmentPool);
        this.CommonMusic = MusicPool.Create(commonMusic);
        this.AmbientMusic = MusicPool.Create(ambientMusic);
        this.EliteMusic = MusicPool.Create(eliteMusic);
        this.Pilots = PilotPool.Create(pilotPool);
        this.Ships = ShipPool.Create(shipPool);
    }

    /// <summary>
    /// The setters are private, so these references are fixed once construction ends.
    /// </summary>
    public PickupLibrary PickupLibrary { get; private set; }
    public EnemyLibrary EnemyLibrary { get; private set; }
    public LocationPool CommonLevels { get; private set; }
    public LocationPool EliteLevels { get; private set; }
    public EnvironmentPool EnvironmentPool { get; private set; }
    public MusicPool CommonMusic { get; private set; }
    public MusicPool EliteMusic { get; private set; }
    public MusicPool AmbientMusic { get; private set; }
    public PilotPool Pilots { get; private set; }
    public ShipPool Ships { get; private set; }
}
