/*
 * Pathfinding vertex that lives on a GameObject. Init puts the object on the node layer and adds a
 * sphere collider sized by Radius, so sphere overlap queries on that layer can find it. ConnectTo
 * links nodes through connection objects held in both lists, Graph assigns id and graph, and
 * UpdateConnections prunes links to destroyed nodes. Radius writes through to the collider, so
 * Init must run before Radius is set.
 */
using System.Collections.Generic;
using System.Linq;
using TALSALIX;
using UnityEngine;

public class Node : MonoBehaviour
{
    public int id;
    public List<NodeConnection> connections = new List<NodeConnection>();
    public bool isRestricted;
    public Graph graph;

    private Room _room;

    private float radius = 0.5f;

    public Room Room
    {
        get { return _room; }
        set { _room = value; }
    }

    public float Radius
    {
        get { return radius; }
        set
        {
            radius = value;
            GetComponent<SphereCollider>().radius = radius;
        }
    }

    /// <summary>
    /// Twice Radius; with the default 0.5 this is 1.0.
    /// </summary>
    public float TouchRadius { get { return Radius * 2; } }

    public List<Node> GetNearbyNodes()
    {
        List<Node> matchNodes = new List<Node>();

        // Reuses the shared cBuffers[0] that Graph.GetNearestNode also fills, so hits are copied
        // out here before any other query overwrites it; hits beyond the buffer length are
        // dropped.
        int nearHits = Physics.OverlapSphereNonAlloc(transform.position, Singleton<LevelGenerator>.Instance.LevelScale, PhysicsHelper.cBuffers[0], LayerHelper.nodeMask);
        for (int i = 0; i < nearHits; i++)
        {
            Node other = PhysicsHelper.cBuffers[0][i].GetComponent<Node>();
            if (other == this)
                continue;
            matchNodes.Add(other);
        }

        return matchNodes;
    }

    public virtual void Init(Room room)
    {
        gameObject.layer = LayerHelper.node;

        SphereCollider trigger = gameObject.AddComponent<SphereCollider>();
        Room = room;
        trigger.radius = Radius;
    }

    public void UpdateConnections()
    {
        // Walks backwards so RemoveAt does not shift entries not yet visited; Unity's null check
        // also catches destroyed nodes.
        for (int i = connections.Count - 1; i >= 0; i--)
            if (!connections[i].to)
                connections.RemoveAt(i);
    }

    public void ConnectTo(Node to)
    {
        NodeConnection con = new NodeConnection(this, to, Mathf.Min(Radius, to.Radius));
        connections.Add(con);
        to.connections.Add(con);
    }

    public static bool IsPassable(PathingTypes nodePathingType, PathingTypes agentPathingType)
    {
        // All on either side passes and None blocks; of the rest, only an Air node with a Ground
        // agent is refused, so a Ground node with an Air agent passes.
        if (nodePathingType == PathingTypes.All || agentPathingType == PathingTypes.All)
            return true;

        if (nodePathingType == PathingTypes.None || agentPathingType == PathingTypes.None)
            return false;

        if (nodePathingType == PathingTypes.Air)
        {
            if (agentPathingType == PathingTypes.Ground)
                return false;
        }

        return true;
    }

    protected virtual void OnDrawGizmos()
    {
        // Node body
        Gizmos.DrawSphere(transform.position, 1.0f);

        // Show connections
        foreach (NodeConnection connection in connections)
        {
            if (!connection.to)
                continue;

            Gizmos.DrawLine(transform.position, connection.to.transform.position);
        }
    }
}
