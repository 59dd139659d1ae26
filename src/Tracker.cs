/*
 * Follows one player ship by entity id over a session, gathering stats and optionally reporting to
 * analytics and Steam. The level callbacks add dropped data and forward level start, completion
 * and failure to the enabled services. Each frame Update resolves the ship and, with analytics on,
 * reports death, weapon swaps with kills and time held, level ups and perk picks by comparing with
 * values saved the frame before; it then accumulates collected data, kills by class and play time.
 */
using DarkTonic.MasterAudio;
using TALSALIX;
using UnityEngine;

public class Tracker : MonoBehaviour
{
	private int id;
	
	public float DataCollected { get; private set; }

	public WeaponData Primary { get; private set; }
	public WeaponData Secondary { get; private set; }

    private bool analytics;
    private bool updateSteam;

    private TALSALIX.Player player;

    public int Mission { get; private set; }

    public float GameTime { get; private set; }

    private WeaponData lastPrimary;
    private WeaponData lastSecondary;

    private int lastPrimaryKills;
    private float lastPrimaryChangeTime;

    private int lastSecondaryKills;
    private float lastSecondaryChangeTime;

    private PerkData lastPerk;

    private int lastLevel;

    public Session Session { get; private set; }

    public int KillsCommon { get; private set; }
    public int KillsElite { get; private set; }
    public int KillsBoss { get; private set; }
    public int KillsRival { get; private set; }

    public int DataDropped { get; private set; }

    public static Tracker Create(int id, TALSALIX.Player player, Session session, bool useAnalytics, bool updateSteam)
    {
        var obj = new GameObject("Tracker");
        var instance = obj.AddComponent<Tracker>();
        instance.id = id;
        instance.player = player;
        instance.Session = session;

        instance.analytics = useAnalytics;
        instance.updateSteam = updateSteam;

        return instance;
    }

    public void OnLevelStarted(Level level)
    {
        if (analytics)
        {
            AnalyticsHelper.ReportLevelStarted(level);
        }

        if (updateSteam)
        {
            SteamHelper.SetSteamStatus(player, level);
        }
    }

    public void OnLevelCompleted(Level level)
    {
        // Dropped data is added on both completion and failure.
        DataDropped += level.DroppedData;

        if (analytics)
        {
            AnalyticsHelper.ReportLevelCompleted(player, level);
        }

        if (updateSteam)
        {
            SteamHelper.SetSteamStatus(player, level);
        }
    }

    public void OnLevelFailed(Level level)
    {
        DataDropped += level.DroppedData;

        if (analytics)
        {
            AnalyticsHelper.ReportLevelFailed(player, level);
        }

        if (updateSteam)
        {
            SteamHelper.SetSteamStatus(player, level);
        }
    }

	void Update()
	{
        var ship = Entity.Get(id) as Ship;

		if (!ship) { return; }

        if (analytics)
        {
            // Death is reported for both Dying and Dead; id then becomes -1, while the rest of
            // this frame still uses the ship fetched above.
            if (ship.State == Ship.StateTypes.Dying || ship.State == Ship.StateTypes.Dead)
            {
                var deathPacket = ship.DeathPacket;

                AnalyticsHelper.ReportPlayerDeath(player, deathPacket.ShipData, deathPacket.WeaponData, deathPacket.ShipClass);

                id = -1;
            }

            // Reports when the weapon differs from last frame's or the ship is dead; on the first
            // frame the old weapon is null. Time held is GameTime since the last report.
            if (lastPrimary != ship.Primary.WeaponData || ship.State == Ship.StateTypes.Dead)
            {
                AnalyticsHelper.ReportWeaponChange(player, lastPrimary, ship.Primary.WeaponData, WeaponClass.Primary, lastPrimaryKills, GameTime - lastPrimaryChangeTime);

                lastPrimaryChangeTime = GameTime;
            }

            lastPrimary = ship.Primary.WeaponData;
            // Saved each frame so a change report carries the kills made with the outgoing weapon.
            lastPrimaryKills = ship.PrimaryKillBuffer;

            if (lastSecondary != ship.Secondary.WeaponData || ship.State == Ship.StateTypes.Dead)
            {
                AnalyticsHelper.ReportWeaponChange(player, lastSecondary, ship.Secondary.WeaponData, WeaponClass.Secondary, lastSecondaryKills, GameTime - lastSecondaryChangeTime);
                lastSecondaryChangeTime = GameTime;
            }

            lastSecondary = ship.Secondary.WeaponData;
            lastSecondaryKills = ship.SecondaryKillBuffer;

            // lastLevel starts at 0, so the first frame with a ship above level 0 reports a level
            // up.
            if (ship.Level > lastLevel)
            {
                AnalyticsHelper.ReportLevelUp(player, ship.Level);
                lastLevel = ship.Level;
            }

            // Compared by reference; each change, including to null, is reported once.
            if (ship.Pilot.LastSelectedPerk != lastPerk)
            {
                lastPerk = ship.Pilot.LastSelectedPerk;

                AnalyticsHelper.ReportPerkSelected(player, lastPerk);
            }
        }

		// Added every frame, so DataCollected sums the ship's data buffer over all tracked frames.
		DataCollected += ship.DataBuffer;

		Primary = ship.Primary.WeaponData;
		Secondary = ship.Secondary.WeaponData;

		Mission = Session.LevelCount;

        // The callback runs once per class value the ship hands over; classes outside the four
        // listed are not counted.
        ship.GetKillBuffer(s =>
        {
            switch (s)
            {
                case ShipClasses.Common:
                    KillsCommon++;
                    break;
                case ShipClasses.Elite:
                    KillsElite++;
                    break;
                case ShipClasses.Boss:
                    KillsBoss++;
                    break;
                case ShipClasses.Rival:
                    KillsRival++;
                    break;
            }
        });

        // Play time only advances while the ship object is active and cannot jump.
        if (ship.gameObject.activeSelf && !ship.CanJump)
        {
            GameTime += Time.deltaTime;
        }
	}
}
