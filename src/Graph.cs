using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using TALSALIX;

public class Graph : ScriptableObject
{
    private int nextId;

    private Dictionary<int, Node> nodes = new Dictionary<int, Node>();

    // Buffers and datastructures to aid in pathfinding
    private HashSet<int> open = new HashSet<int>();
    private Dictionary<int, float> costs = new Dictionary<int, float>();
    private HashSet<int> closed = new HashSet<int>();
    private Dictionary<Node, Node> prev = new Dictionary<Node, Node>();

    /// <summary>
    /// NonAlloc buffers: at most 128 colliders are seen, and at most 64 nodes are returned.
    /// </summary>
    private Collider[] searchBuffer = new Collider[128];
    private Node[] nodeBuffer = new Node[64];

    private void Awake()
    {
    }

    /// <summary>
    /// Append to the nodes list
    /// </summary>
    public void AddNodes(List<Node> nodes)
    {
        foreach (Node node in nodes)
            AddNode(node);
    }

    /// <summary>
    /// Append to the nodes list
    /// </summary>
    public void AddNode(Node node)
    {
        // IDs come from a counter that only increases, so they are never reused, even after
        // RemoveNode.
        node.id = nextId;
        nextId += 1;
        node.name = "Node " + node.id;
        // Dictionary.Add throws if the same node is added twice, because AddNode first gives it a
        // fresh ID and then adds that key.
        nodes.Add(node.id, node);
        node.graph = this;
    }

    /// <summary>
    /// Get a node by its id
    /// </summary>
    public Node GetNode(int id)
    {
        return nodes[id];
    }

    public List<Node> GetNodes()
    {
        return nodes.Values.ToList();
    }

    /// <summary>
    /// Get all nodes in a room
    /// </summary>
    public List<Node> GetNodes(Room room)
    {
        List<Node> matches = new List<Node>();
        foreach (KeyValuePair<int, Node> pair in nodes)
            if (pair.Value.Room == room)
                matches.Add(pair.Value);
        return matches;
    }

    /// <summary>
    /// Random node selection is unavailable; always returns no node
    /// </summary>
    public Node GetRandomNode(PathingTypes pathingType = PathingTypes.All, Node ignore = null)
    {
        // Callers must handle a null result.
        return null;
    }

    /// <summary>
    /// Returns the node closest to the search position, in range
    /// </summary>
    public Node GetNearestLocalNode(
        Vector3 searchPos,
        PathingTypes pathingType = PathingTypes.All,
        float searchRadius = 20.0f)
    {
        return GetNearestNode(searchPos, pathingType, searchRadius, this);
    }

    /// <summary>
    /// This searches physics layer 19 (nodes) across the whole scene. The graph argument is not
    /// used, so nodes from any graph can be returned, and it returns null if none are within range.
    /// </summary>
    public static Node GetNearestNode(
        Vector3 searchPos,
        PathingTypes pathingType = PathingTypes.All,
        float searchRadius = 20.0f,
        Graph graph = null)
    {
        // Get all nearby nodes, within search radius and on the node layer
        Node nearestNode = null;
        float nearestDist = float.MaxValue;

        // cBuffers[0] is shared with Node.GetNearbyNodes, so its contents are only valid until the
        // next query that uses it.
        int hits = Physics.OverlapSphereNonAlloc(searchPos, searchRadius, PhysicsHelper.cBuffers[0], LayerHelper.nodeMask);
        for (int i = 0; i < hits; i++)
        {
            Node node = PhysicsHelper.cBuffers[0][i].GetComponent<Node>();
            float dist = Vector3.SqrMagnitude(searchPos - node.transform.position);
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearestNode = node;
            }
        }

        return nearestNode;
    }

    /// <summary>
    /// Returns the shared nodeBuffer, which the next call overwrites. The valid entries come first
    /// and the rest are null.
    /// </summary>
    public Node[] GetNearbyNodes(Vector3 searchPos, float minDist, float maxDist, bool mustBeVisible)
    {
        int searchHits = Physics.OverlapSphereNonAlloc(searchPos, maxDist, searchBuffer, LayerHelper.nodeMask);
        float minDistSQR = minDist * minDist;
        float maxDistSQR = maxDist * maxDist;
        int buffer = 0;
        for (int i = 0; i < searchHits && buffer < nodeBuffer.Length; i++)
        {
            // if it is out of the camera's view frustum
            if (mustBeVisible && !MathHelper.IsPositionInViewport(searchBuffer[i].transform.position))
                continue;

            float sqrDist = (searchBuffer[i].transform.position - searchPos).sqrMagnitude;
            // The bounds are strict, so a node exactly at minDist or maxDist is excluded.
            if (sqrDist > minDistSQR && sqrDist < maxDistSQR)
            {
                nodeBuffer[buffer] = searchBuffer[i].GetComponent<Node>();
                buffer++;
            }
        }

        // Clear end of array
        for (int i = buffer; i < nodeBuffer.Length; i++)
            nodeBuffer[i] = null;
        return nodeBuffer;
    }

    /// <summary>
    /// Computes the breadth-first depth of every node from the root
    /// </summary>
    public Dictionary<int, float> BreadthFirstSearch(Node root)
    {
        Dictionary<int, float> depths = new Dictionary<int, float>();
        // Any node the search cannot reach keeps PositiveInfinity as its depth.
        foreach (KeyValuePair<int, Node> node in nodes)
            depths.Add(node.Key, float.PositiveInfinity);

        Queue<Node> frontier = new Queue<Node>();
        depths[root.id] = 0;
        frontier.Enqueue(root);

        while (frontier.Count > 0)
        {
            Node curNode = frontier.Dequeue();
            // This follows every connection stored on the node. Because ConnectTo puts the same
            // connection on both nodes, a connection whose "to" is the current node leads back to
            // itself.
            foreach (NodeConnection connection in curNode.connections)
            {
                if (depths[connection.to.id] == float.PositiveInfinity)
                {
                    depths[connection.to.id] = depths[curNode.id] + 1;
                    frontier.Enqueue(connection.to);
                }
            }
        }

        return depths;
    }

    /// <summary>
    /// Finds shortest path between from and goal positions, non inclusive
    /// </summary>
    public NodePath GetPath(
        Vector3 from,
        Vector3 goal,
        PathingTypes pathingType = PathingTypes.All,
        Heuristic heuristic = null,
        Room room = null)
    {
        Node nodeFrom = GetNearestNode(from, pathingType);
        Node nodeGoal = GetNearestNode(goal, pathingType);
        return GetPath(nodeFrom, nodeGoal, pathingType, heuristic, room);
    }

    public NodePath GetPath(
        Node from,
        Vector3 goal,
        PathingTypes pathingType = PathingTypes.All,
        Heuristic heuristic = null,
        Room room = null)
    {
        Node nodeGoal = GetNearestNode(goal, pathingType);
        return GetPath(from, nodeGoal, pathingType, heuristic, room);
    }

    public NodePath GetPath(
        Node start,
        Node goal,
        PathingTypes pathingType = PathingTypes.All,
        Heuristic heuristic = null,
        Room room = null)
    {
        // Only the goal is checked for membership; a start node that is not in this graph causes a
        // KeyNotFoundException at costs[start.id].
        if (!nodes.ContainsKey(goal.id))
        {
            Debug.LogError(goal.name + " is not connected to graph " + this.name);
            return null;
        }

        open.Clear();
        costs.Clear();
        closed.Clear();
        prev.Clear();
        NodePath path = new NodePath();
        // Every node starts in open, so each loop step does a linear scan. That makes the search
        // O(n squared) in the node count, on top of the edge work.
        foreach (KeyValuePair<int, Node> node in nodes)
        {
            open.Add(node.Key);
            costs.Add(node.Key, float.PositiveInfinity);
        }

        costs[start.id] = 0.0f;

        Node curNode = start;
        while (open.Count > 0)
        {
            // Find node in open with lowest cost
            int openKey = open.First();
            foreach (int key in open)
                if (costs[key] < costs[openKey])
                    openKey = key;

            curNode = nodes[openKey];

            // Check for complettion
            if (curNode == goal)
                break;

            // Consider node
            open.Remove(curNode.id);
            closed.Add(curNode.id);

            // Grab adjacent nodes to connected nodes
            for (int i = 0; i < curNode.connections.Count; i++)
            {
                Node to = curNode.connections[i].to;

                // Skip nodes not in open list
                if (!open.Contains(to.id))
                    continue;

                // Cost is total path distance
                float dist = costs[curNode.id] + curNode.connections[i].distance;

                // Use the ConnectingHeuristic function to apply behavioral changes to the A* path
                if (heuristic != null)
                    dist += heuristic.CalculateCost(curNode.connections[i], goal);

                if (costs[to.id] > dist)
                {
                    costs[to.id] = dist;
                    prev[to] = curNode;
                }
            }
        }

        // Reconstruct path
        while (prev.ContainsKey(goal))
        {
            path.nodes.Add(goal);
            goal = prev[goal];
        }

        path.nodes.Add(goal);
        // If the goal is unreachable, prev has no entry for it, the list holds only the goal, and
        // isValid is false unless the goal is the start.
        path.isValid = path.nodes[path.nodes.Count - 1] == start;
        return path;
    }

    /// <summary>
    /// Remove a node from the graph
    /// </summary>
    public void RemoveNode(Node node)
    {
        // This does not remove connections that other nodes hold to this one;
        // Node.UpdateConnections prunes them once Unity treats the destroyed node as null.
        nodes.Remove(node.id);
        Destroy(node.gameObject);
    }

    public void Clear()
    {
        // The values are copied first because RemoveNode changes the dictionary while the loop
        // runs.
        List<Node> removeNodes = nodes.Values.ToList();
        foreach (Node node in removeNodes)
            RemoveNode(node);
    }

    /// <summary>
    /// The origin can appear in the result once any neighbour links back to it, because it is never
    /// marked as visited beforehand.
    /// </summary>
    public List<Node> GetAdjacentNodes(Node origin, int maxDepth = 1)
    {
        Dictionary<int, Node> matchNodes = new Dictionary<int, Node>();
        Queue<Node> frontier = new Queue<Node>();
        frontier.Enqueue(origin);
        int depth = 0;
        while (depth < maxDepth)
        {
            depth++;
            Queue<Node> cur = new Queue<Node>(frontier);
            frontier.Clear();
            while (cur.Count > 0)
            {
                Node curNode = cur.Dequeue();
                foreach (NodeConnection connection in curNode.connections)
                {
                    if (!matchNodes.ContainsKey(connection.to.id))
                    {
                        frontier.Enqueue(connection.to);
                        matchNodes.Add(connection.to.id, connection.to);
                    }
                }
            }
        }

        return matchNodes.Values.ToList();
    }

    public Node CreateNode(Vector3 pos, Room room)
    {
        GameObject nodeObj = new GameObject("Node");
        nodeObj.transform.position = pos;
        Node node = nodeObj.AddComponent<Node>();
        node.Init(room);
        AddNode(node);
        return node;
    }

    ///
    /// Automatic connecting scripts
    ///
    #region Auto Connect Methods

    public static List<Node> HamiltonianPath(List<Node> nodes)
    {
        // Works on a copy so the caller's list is left alone.
        nodes = new List<Node>(nodes);

        List<Node> path = new List<Node>();

        List<Node> leftNodes = nodes.Where(n => n.transform.position.x < 0).ToList();
        // Nodes at exactly x = 0 count as right-side nodes.
        List<Node> rightNodes = nodes.Where(n => !leftNodes.Contains(n)).ToList();

        bool lastInLeft = false;
        bool isLast = true;
        while (true)
        {
            Segment segment = CrossSegment(nodes);

            // Path complete!
            if (segment == null)
                break;

            // We've crossed the middle, so run across
            if (lastInLeft)
            {
                // If we stopped on a side without nodes on the path, continue to the side with nodes
                if (rightNodes.Contains(path.Last()) || rightNodes.Contains(segment.left))
                {
                    path.Add(segment.left);
                    nodes.Remove(segment.left);
                    isLast = true;
                }
                else // Continue on the left
                    lastInLeft = false;
            }
            else // Go across the middle onto the right
            {
                path.Add(segment.right);
                nodes.Remove(segment.right);

                lastInLeft = true;
                isLast = false;
            }
        }

        // If any nodes are left, iterate through them in the same direction
        while (nodes.Count > 0)
        {
            Node next = null;
            // if we finished the path on the right side
            if (isLast)
            {
                // Leftovers are added in ascending x order if the last step was on the left, and
                // in descending order otherwise.
                next = nodes.OrderBy(n => n.transform.position.x).First();
            }
            else // finished the path on the left side
            {
                next = nodes.OrderBy(n => n.transform.position.x).Last();
            }

            path.Add(next);
            nodes.Remove(next);
        }

        return path;
    }

    private static Segment CrossSegment(List<Node> nodes)
    {
        // Fewer than 3 nodes cannot form a hull, so the crossing phase ends here and the leftover
        // loop handles them.
        if (nodes.Count < 3)
            return null;

        // Convex hull path
        List<Node> hull = ConvexHull(nodes);
        Segment maxSegment = null;
        // Each pass checks the edge from hull[0] to hull[1]. The first hull node is appended so the
        // closing edge from the last hull node back to the first is also checked.
        hull.Add(hull[0]);
        while (hull.Count >= 2)
        {
            List<Node> path = new List<Node> { hull[0], hull[1] };
            Segment curSegment = new Segment();
            hull.RemoveAt(0);

            // Segment must have a left and right poiont
            curSegment.left = path.OrderBy(n => n.transform.position.x).First();
            curSegment.right = path.OrderBy(n => n.transform.position.x).Last();
            curSegment.top = path.OrderBy(n => n.transform.position.z).Last();

            // Check if it crosses the middle
            if (curSegment.left.transform.position.x < 0 && curSegment.right.transform.position.x > 0)
            {
                // if this crossing is the furthest ahead, it is the new max
                if (maxSegment != null && curSegment.top.transform.position.z > maxSegment.top.transform.position.z)
                    maxSegment = curSegment;
                // if it is the only one, it is the new max
                else if (maxSegment == null)
                    maxSegment = curSegment;
            }
        }

        return maxSegment;
    }

    public static List<Node> ConvexHull(List<Node> nodes)
    {
        if (nodes.Count < 3)
            throw new System.ArgumentException("At least 3 points required", "points");

        List<Node> hull = new List<Node>();

        // Get left-most point
        Node curNode = nodes.Where(p => p.transform.position.x == nodes.Min(min => min.transform.position.x)).First();

        Node nextNode;

        // Keep moving left to right until we find a point that
        // wraps back around to the first point
        do
        {
            hull.Add(curNode);
            nextNode = nodes[0];
            for (int i = 1; i < nodes.Count; i++)
            {
                // A candidate that is counter-clockwise from the current edge replaces it.
                // Collinear points are not replaced, so which of them is kept depends on the list
                // order.
                if ((curNode == nextNode) || (Orientation(
                    curNode.transform.position,
                    nextNode.transform.position,
                    nodes[i].transform.position) == -1))
                    nextNode = nodes[i];
            }

            curNode = nextNode;

        }
        while (nextNode != hull[0]);

        return hull;
    }

    /// <summary>
    /// Given 3 points determine the orientation (clockwise or counter-)
    /// </summary>
    private static int Orientation(Vector3 p1, Vector3 p2, Vector3 p)
    {
        // Cross Product
        var value = ((p2.x - p1.x) * (p.z - p1.z)) - ((p.x - p1.x) * (p2.z - p1.z));
        if (value > 0)
            return -1;  // CCW
        else if (value < 0)
            return 1;   // CW
        else
            return 0;   // Collinear
    }

    #endregion

    /// <summary>
    /// Data struct to make node pair connections across the central divide
    /// </summary>
    private class Segment
    {
        public Node left;
        public Node right;
        public Node top;
    }
}
