/*
 * Point marker holding a pathfinding Node. Its gizmo is a green wire sphere of radius 0.1 inside a
 * dimmer one of radius 0.5.
 */
using UnityEngine;
using Pathfinding;

public class RNode : RPoint
{
	public Node node;

	protected override void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position, 0.1f);
		Gizmos.color = Color.green / 2;
		Gizmos.DrawWireSphere(transform.position, 0.5f);
	}
}
