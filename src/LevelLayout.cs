/*
 * Serializable level description. A LevelLayout asset holds an ordered list of RoomLayout entries.
 * Each entry carries room size and portal width ranges, floor, hole and mask generation settings,
 * spawn settings, and flags with settings for forcefield, firewall, barricade and door obstacles.
 * Rooms refer to each other through parent and the integer unlock, key and teleport lists.
 */
using Delaunay;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class LevelLayout : ScriptableObject
{
    public List<RoomLayout> rooms;
    public LevelLayout()
    {
        rooms = new List<RoomLayout>();
    }
}

[Serializable]
public class RoomLayout
{
    [Header("Properties")]
    public bool treasure;
    [Range(0, 1)]
    public float portalWidthMin;
    [Range(0, 1)]
    public float portalWidthMax = 1;
    public Vector2Int sizeMin;
    public Vector2Int sizeMax;
    [Header("Layout")]
    public float floorDensity;
    public int floorSize;
    public float holeDensity;
    public int holeSize;
    public MaskTypes maskType;
	[Range(0, 1)]
	public float maskMax;
	[Range(0, 1)]
	public float maskMin;
    public KruskalType spanType;
	public SpanTags spanTag;

    [Header("Spawns")]
    public float spawnDensity;
    public float spawnValue;

    [Header("Forcefield")]
    public bool forcefield;

    [Header("Firewall")]
    public bool firewall;
    public WeaponData weapon;
    public FiringData firingData;

    [Header("Barricade")]
    public bool barricade;

    [Header("Door")]
    public bool door;
    public bool enterAlarm;
    public bool exitAlarm;

    /// <summary>
    /// parent starts at -1, and the integer lists below start empty rather than null.
    /// </summary>
    public int parent = -1;
    public List<int> forcefieldUnlocks = new List<int>();
    public List<int> firewallUnlocks = new List<int>();
    public List<int> barricadeKeys = new List<int>();
    public List<int> doorKeys = new List<int>();
    [Header("Teleport")]
    public List<int> teleports = new List<int>();
    public List<int> teleportKeys = new List<int>();
}
