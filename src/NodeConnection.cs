/*
 * Link between two nodes carrying the narrower of their radii and the distance measured once at
 * construction.
 */
using System;
using UnityEngine;

[Serializable]
public class NodeConnection
{
    public Node from;
    public Node to;
    public float radius;
    public float distance;
    public bool connected;

    public NodeConnection(Node node1, Node node2, float radius)
    {
        from = node1;
        to = node2;
        this.radius = radius; // narrowest point on the path, determines maxSpeed while traveling
        distance = Vector3.Distance(node1.transform.position, node2.transform.position);
        connected = true;
    }

    public bool IsDiagonal
    {
        get {
            // LevelScale 10 gives a cutoff of 11: a 10-unit neighbour is straight, a 14.1-unit one
            // diagonal.
            return distance > Singleton<LevelGenerator>.Instance.LevelScale * 1.1f;
        }
    }
}
