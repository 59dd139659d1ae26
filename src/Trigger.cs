/*
 * A serializable link from an objective to the level. Each of the four IDs is -1 when unused, or
 * otherwise indexes a teleport or a forcefield, barricade or door group in Composer.Level. Fire
 * handles every ID that is set, in that order: it unlocks one padlock step on each target, shows a
 * popup at the sender and tells the spawner about the nearest room.
 */
using System;
using UnityEngine;

[Serializable]
public class Trigger
{
	public int teleportID = -1;

	public int forcefieldID = -1;

	public int barricadeID = -1;

    public int doorID = -1; 

    /// <summary>
    /// Copies all four IDs, so a -1 in t clears the matching ID here.
    /// </summary>
    public void Set(Trigger t)
    {
        teleportID = t.teleportID;
        forcefieldID = t.forcefieldID;
        barricadeID = t.barricadeID;
        doorID = t.doorID;
    }

    public void Fire(GameObject sender)
    {
        if (teleportID > -1)
        {
            // One Unlock per Fire. If the padlock is still locked, its LockCount is shown, so a
            // count of 2 reads "2 BATTERIES TO GO".
            Composer.Level.teleports[teleportID].Padlock.Unlock();
            Portal teleport = Composer.Level.teleports[teleportID];
            if (!teleport.Padlock.IsLocked)
            {
                TextPopup.DoMessagePopup(sender.transform.position, "TELEPORT ACTIVATED");
            }
            else
            {
                int numLeft = Composer.Level.teleports[teleportID].Padlock.LockCount;
                TextPopup.DoMessagePopup(sender.transform.position, numLeft + " BATTERIES TO GO");
            }
            // TriggerSpawns runs once per ID that is set, so a trigger with two IDs notifies the
            // spawner twice.
            TriggerSpawns(sender.transform.position);
        }
        if (forcefieldID > -1)
        {
            foreach (Forcefield field in Composer.Level.forcefieldGroups[forcefieldID])
            {
                field.Padlock.Unlock();
            }
            // Every member of the group is unlocked, but only the first member's padlock decides
            // the message.
            if (!Composer.Level.forcefieldGroups[forcefieldID][0].Padlock.IsLocked)
            {
                TextPopup.DoMessagePopup(sender.transform.position, "FORCEFIELD DISABLED");
            }
            else
            {
                int numLeft = Composer.Level.forcefieldGroups[forcefieldID][0].Padlock.LockCount;
                TextPopup.DoMessagePopup(sender.transform.position, numLeft + " GENERATORS TO GO");
            }
            TriggerSpawns(sender.transform.position);
        }
        if (barricadeID > -1)
        {
            foreach (Barricade block in Composer.Level.barricadeGroups[barricadeID])
            {
                block.Padlock.Unlock();
            }
            if (!Composer.Level.barricadeGroups[barricadeID][0].Padlock.IsLocked)
            {
                TextPopup.DoMessagePopup(sender.transform.position, "BARRICADE DESTROYED");
            }
            else
            {
                int numLeft = Composer.Level.barricadeGroups[barricadeID][0].Padlock.LockCount;
                TextPopup.DoMessagePopup(sender.transform.position, numLeft + " DETONATORS TO GO");
            }
            TriggerSpawns(sender.transform.position);
        }
        if (doorID > -1)
        {
            foreach (Door gate in Composer.Level.doorGroups[doorID])
            {
                gate.Padlock.Unlock();
            }
            if (!Composer.Level.doorGroups[doorID][0].Padlock.IsLocked)
            {
                TextPopup.DoMessagePopup(sender.transform.position, "GATE OPENED");
            }
            else
            {
                int numLeft = Composer.Level.doorGroups[doorID][0].Padlock.LockCount;
                TextPopup.DoMessagePopup(sender.transform.position, numLeft + " KEYS TO GO");
            }
            TriggerSpawns(sender.transform.position);
        }
    }

    public void TriggerSpawns(Vector3 source)
    {
        // Spawns are tied to the room nearest the given point, not to the sender itself.
        Room room = Room.GetNearest(source);
        Composer.Instance.Spawner.OnObjectiveTriggered(room);
    }

    public void Reset()
    {
        // Sets all four IDs back to -1, after which Fire does nothing.
        teleportID = -1;
        forcefieldID = -1;
		barricadeID = -1;
        doorID = -1;
    }
}
