/*
 * An editor-placed spawn marker with a spawn chance and an optional enemy point. Its blue gizmo
 * shows that link and a one-unit forward line.
 */
using System;
using UnityEngine;

public class RSpawnPoint : RPoint
{
	public EnemyPoint enemyPoint;

	[Range(0f, 1f)]
	public float spawnChance = 1f;

	protected override Color GizmoColor => Color.blue;

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		if (enemyPoint)
		{
			Gizmos.DrawLine(transform.position, enemyPoint.transform.position);
		}
		Gizmos.DrawLine(transform.position, transform.position + transform.forward);
	}
}
