/*
 * Holds one generated level's settings, its room graph, map and pools, and its level objects
 * grouped by kind. It also tallies what drops during play: data and credits as running totals, and
 * pickups as a list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Level
{
    public enum Types
    {
        Common,
        Elite,
        Final
    }

    /// <summary>
    /// Wall, Floor and Hole take their values from PathingHelper's tag constants; Air is 0 and
    /// Spawn is 2.
    /// </summary>
    public enum NodeTags { Air = 0, Wall = PathingHelper.wallTag, Spawn = 2, Floor = PathingHelper.floorTag, Hole = PathingHelper.holeTag }

    #region Configuration
    public int index, seed, difficulty, rivalLevel, weaponLevel;

    public float enemyDensity, eliteDensity, treasureDensity;

    public int eliteCount;

    public bool spawnSuperBoss;

    public Types type;

    public Location location;

    public EnvironmentSet environment;

    public float difficultyValue;

    public bool isHidden;
    #endregion

    public Graph roomGraph;

    public Map map;

    public Transform roomRoot;

    public int graphIndex;

    public Vector3 playerSpawn;
    public EnemyPool enemyPool;
    public ShipPool shipPool;
    public PickupPool pickupPool;

    // All unique bosses that will populate this level, which may exceed the predefined amount defined in LCData
    public List<ShipData> bosses = new List<ShipData>();

    // All unique rivals that will populate this level, which may exceed the predefined amount defined in LCData
    public List<PilotData> rivals = new List<PilotData>();

    // List structure with logical relation
    public List<Room> rooms = new List<Room>();
    /// <summary>
    /// Each inner list is one group of objects.
    /// </summary>
    public List<List<Forcefield>> forcefieldGroups = new List<List<Forcefield>>();
    public List<List<Barricade>> barricadeGroups = new List<List<Barricade>>();
    public List<List<Door>> doorGroups = new List<List<Door>>();
    public List<Portal> teleports = new List<Portal>();
    public List<List<Firewall>> firewallGroups = new List<List<Firewall>>();

    public int DroppedData { get; private set; }
    public int DroppedCredits { get; private set; }
    /// <summary>
    /// Starts with room for 32 entries and grows past that.
    /// </summary>
    private List<PickupData> droppedPickups = new List<PickupData>(32);

    public MusicPool combatMusic;
    public MusicPool peaceMusic;

    #region Drop Tracking
    public void AddDroppedData(int data)
    {
        this.DroppedData += data;
    }

    /// <summary>
    /// Adds to the running credit total; the sign of the value is not checked.
    /// </summary>
    public void AddDroppedCredts(int credits)
    {
        this.DroppedCredits += credits;
    }

    public void AddDroppedPickup(PickupData pickup)
    {
        // Pickups that test false, such as null, are skipped; duplicates are kept, so one pickup
        // can appear more than once.
        if (!pickup)
            return;

        this.droppedPickups.Add(pickup);
    }

    /// <summary>
    /// Calls action on each pickup in drop order without handing out the list itself.
    /// </summary>
    public void GetDroppedPickups(Action<PickupData> action)
    {
        for (int i = 0; i < this.droppedPickups.Count; i++)
            action(this.droppedPickups[i]);
    }

    /// <summary>
    /// True if the pickup was dropped at least once.
    /// </summary>
    public bool HasDropped(PickupData pickup)
    {
        return this.droppedPickups.Contains(pickup);
    }
    #endregion// Drop Tracking
}
