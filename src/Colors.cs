/*
 * Scene-wide palette read through static properties. Each property forwards to a serialized field
 * of the single Colors instance, so callers need no reference to it. The values are set in the
 * inspector and nothing here reassigns them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Colors : Singleton<Colors> {
    public static SColor Blast { get { return Instance.blast; } }

    public static SColor Fire { get { return Instance.fire; } }

    public static SColor Damage { get { return Instance.damage; } }

    public static SColor PickupConsumeable { get { return Instance.pickupConsumeable; } }

    /// <summary>
    /// Enemy tiers use ShipColors rather than a single SColor, with one set for each tier from
    /// common to super boss.
    /// </summary>
    public static ShipColors EnemyCommon { get { return Instance.enemyCommon; } }

    public static ShipColors EnemyElite { get { return Instance.enemyElite; } }

    public static ShipColors EnemySuperElite { get { return Instance.enemySuperElite; } }

    public static ShipColors EnemyExperimental { get { return Instance.enemyExperimental; } }

    public static ShipColors EnemySuperBoss { get { return Instance.enemySuperBoss; } }

    public static SColor Hull { get { return Instance.hull; } }

    public static SColor Energy { get { return Instance.energy; } }

    public static SColor UIPrimary { get { return Instance.uiPrimary; } }

    public static SColor Credits { get { return Instance.credits; } }

    public static SColor Data { get { return Instance.data; } }

    /// <summary>
    /// Objective returns the serialized list itself, so any change a caller makes to it is seen by
    /// every later reader.
    /// </summary>
    public static List<SColor> Objective { get { return Instance.objective; } }

    public static SColor Positive { get { return Instance.positive; } }

    public static SColor Negative { get { return Instance.negative; } }

    /// <summary>
    /// These backing fields are filled in the inspector; the static properties above are the only
    /// readers shown.
    /// </summary>
    [SerializeField]
    SColor blast;

    [SerializeField]
    SColor fire;

    [SerializeField]
    SColor damage;

    [SerializeField]
    SColor pickupConsumeable;

    [SerializeField]
    ShipColors enemyCommon;

    [SerializeField]
    ShipColors enemyElite;

    [SerializeField]
    ShipColors enemySuperElite;

    [SerializeField]
    ShipColors enemyExperimental;

    [SerializeField]
    ShipColors enemySuperBoss;

    [SerializeField]
    SColor hull;

    [SerializeField]
    SColor energy;

    [SerializeField]
    SColor uiPrimary;

    [SerializeField]
    SColor credits;

    [SerializeField]
    SColor data;

    [SerializeField]
    List<SColor> objective;
    
    [SerializeField]
    SColor positive;

    [SerializeField]
    SColor negative;
}
