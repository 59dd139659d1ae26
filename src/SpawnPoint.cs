/*
 * Tracks one enemy ship per spawn position by entity id, with -1 meaning empty. Spawn records the
 * ship and places it either directly or through a Teleporter. Update must be called regularly:
 * once the ship is gone or dead, it reports the stored value through the shared callback. Migrate
 * respawns a live ship at another point.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Spawn points used to spawn Enemy ships
/// </summary>
[Serializable]
public class SpawnPoint
{
    private Action<float> onSpawnKilled;

    private int ship = -1;

    public SpawnPoint(Vector3 point, Action<float> onSpawnKilled)
    {
        Point = point;

        // SpawnPoint shares a delegate with it's parent, so when the spawned ship is killed it will inform the parent of its origin
        this.onSpawnKilled = onSpawnKilled;
    }

    #region Properties
    public Vector3 Point { get; private set; }
    public float Value { get; private set; }
    public bool IsAlive { get { return ship >= 0; } }
    /// <summary>
    /// Queries the A* grid graph for the nearest node on every read.
    /// </summary>
    public uint TerrainTag { get { return AstarPath.active.data.gridGraph.GetNearest(Point).node.Tag; } }

    #endregion

    /// <summary>
    /// Spawn an enemy ship
    /// </summary>
    public void Spawn(Ship ship, float value, bool teleport)
    {
        // Stores the id rather than the ship, so Update looks it up fresh and notices a destroyed
        // ship.
        this.ship = ship.ID;
        Value = value;

        if (teleport)
        {
            // Teleporters have different effect depending on class
            float teleportRadius = ship.CollisionRadius * 2.5f;
            // CollisionRadius 1 gives radius 2.5 and delay 1.0; a Rival doubles both to 5 and 2.0,
            // while a Boss doubles only the delay.
            float delay = .5f + (ship.CollisionRadius / 2);
            Color teleportColor = Colors.EnemyCommon.fx.Color;
            switch (ship.ShipClass)
            {
                case ShipClasses.Elite:
                    teleportColor = Colors.EnemyElite.fx.Color;
                    break;
                case ShipClasses.Rival:
                    teleportColor = ship.ShipColors.fx.Color;
                    teleportRadius *= 2;
                    delay *= 2;
                    MasterAudio.PlaySound3DAtVector3AndForget("Rival Spawn", Point);
                    break;

                case ShipClasses.Boss:
                    teleportColor = Colors.EnemyExperimental.fx.Color;
                    delay *= 2;
                    MasterAudio.PlaySound3DAtVector3AndForget("Boss Spawn", Point);
                    break;
            }

            // Non-common ships add up to 0.75 extra random delay.
            if (ship.ShipClass != ShipClasses.Common)
                delay += UnityEngine.Random.Range(0, 0.75f);

            Teleporter.Create(Point, ship, teleportRadius, delay, teleportColor);
        }
        else
            ship.transform.position = Point;
    }

    public void Update()
    {
        if(ship >= 0)
        {
            Ship s = Entity.Get(ship) as Ship;
            if (!s || s.State == Ship.StateTypes.Dead)
            {
                // The callback runs once, since Clear stops later checks.
                onSpawnKilled(Value);
                Clear();
            }
        }
    }

    public void Migrate(SpawnPoint to)
    {
        Ship s = Entity.Get(ship) as Ship;
        // If the ship is gone nothing moves and Update reports it later; the target point always
        // uses teleport.
        if (s)
        {
            to.Spawn(s, Value, true);
            Clear();
        }
    }

    private void Clear()
    {
        ship = -1;
    }
}
