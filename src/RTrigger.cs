/*
 * A scripted relay: when activated it rolls triggerChance once and, on success, activates every
 * target in list order. TriggerConnections is virtual so subclasses can change how targets are
 * chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RTrigger : RObject
{
    [Range(0f, 1f)]
	public float triggerChance = 1f;

	public List<RObject> targets = new List<RObject>();

    protected override void OnActivated()
    {
        TriggerConnections();
    }

    protected virtual void TriggerConnections()
    {
        if (RndHelper.Bool(triggerChance))
        {
            foreach (RObject obj in targets)
            {
                obj.Activate();
            }
        }
    }

    void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "RTrigger.png");
	}
}
