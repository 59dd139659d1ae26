/*
 * A waypoint whose links are always added in both directions by Connect. Next returns a random
 * linked point, and the editor draws each link as a line.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyPoint : RPoint
{
    [SerializeField]
    private EnemyPoint next;

    private List<EnemyPoint> connections = new List<EnemyPoint>();

    public EnemyPoint Next { get { return connections.GetRandomElement(); } }

    protected override Color GizmoColor { get { return Color.red; } }

    /// <summary>
    /// Connecting the same pair twice adds duplicate entries, which makes that neighbour more
    /// likely to be picked by Next.
    /// </summary>
    public static void Connect(EnemyPoint p1, EnemyPoint p2)
    {
        p1.connections.Add(p2);
        p2.connections.Add(p1);
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        foreach (EnemyPoint point in this.connections)
        {
            Gizmos.DrawLine(this.transform.position, point.transform.position);
        }
    }
}
