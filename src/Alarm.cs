/*
 * Watches the room it was created in and, each frame while that room is awake and holds the
 * player, looks for an enemy ship of boss or rival class among the room's entities. When such a
 * ship appears it locks the room down and switches on the child klaxon. Once none is found it
 * lifts the lockdown and switches the klaxon off. Create must be used, because Init sets the room
 * that Update reads.
 */
using System;
using UnityEngine;

public class Alarm : MonoBehaviour
{
    private Klaxon klaxon;

    private SphereCollider collider;

    private Room room;

    /// <summary>
    /// Last state applied, so lockdown and klaxon calls happen only when the state changes, not
    /// every frame.
    /// </summary>
    private bool isTriggered;

    private void Awake()
    {
        this.gameObject.layer = LayerHelper.shipTrigger;

        // Passing true finds the klaxon even when its object is inactive.
        this.klaxon = GetComponentInChildren<Klaxon>(true);
    }

    public static Alarm Create(Vector3 pos, Room r)
    {
        // Keeps x and z but snaps the height to the generator's floor height.
        pos.Set(pos.x, Singleton<LevelGenerator>.Instance.FloorHeight, pos.z);

        // Picks one of four right-angle turns: 0, 90, 180 or 270 degrees about the vertical axis.
        Quaternion rot = Quaternion.Euler(0.0f, (float)UnityEngine.Random.Range(0, 4) * 90.0f, 0.0f);
        Alarm alarm = Instantiate(Singleton<SharedAssets>.Instance.fx.alarm, pos, rot, r.transform);
        alarm.Init(r);

        return alarm;
    }

    private void Init(Room room)
    {
        this.room = room;
    }

    private void Update()
    {
        bool hasBoss = false;

        // If the we are awake and have the player inside, we can attempt to trigger
        if (!room.IsSleeping && room.ContainsPlayer)
        {
            foreach (Entity entity in room.LocalEntities)
            {
                Ship ship = entity as Ship;

                if (ship != null && ship.Team == Composer.EnemyTeam && (ship.ShipClass == ShipClasses.Boss || ship.ShipClass == ShipClasses.Rival))
                {
                    hasBoss = true;
                    break;
                }
            }
        }

        // Check if the state has changed at all
        if (isTriggered)
        {
            // Deactivate
            if (!hasBoss)
            {
                isTriggered = false;
                room.SetLockdown(false);
                klaxon.SetState(false);
            }
        }
        else
        {
            // Activate
            if (hasBoss)
            {
                isTriggered = true;
                room.SetLockdown(true);
                klaxon.SetState(true);
            }
        }
    }
}
