/*
 * A trigger variant that, on a successful triggerChance roll, activates just one random target
 * instead of all of them. It can optionally choose only among targets whose GameObject is
 * currently inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class RSelector : RTrigger
{
	public bool onlySelectInactive;

    protected override void TriggerConnections()
    {
        if (RndHelper.Bool(triggerChance))
        {
            if (onlySelectInactive)
            {
                buffer.Clear();
                foreach (RObject obj in targets)
                {
                    if (!obj.gameObject.activeSelf)
                        buffer.Add(obj);
                }
                if (buffer.Count > 0)
                {
                    buffer.GetRandomElement().Activate();
                }
            }
            else
            {
                targets.GetRandomElement().Activate();
            }
        }
    }

    /// <summary>
    /// Shared by every RSelector and cleared before each use, so it only saves allocating a new
    /// list per activation.
    /// </summary>
    static List<RObject> buffer = new List<RObject>(16);

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "RSelector.png");
    }
}
