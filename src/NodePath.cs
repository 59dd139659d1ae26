/*
 * Result of Graph.GetPath, with nodes ordered goal first and isValid set when the chain reaches
 * the start, plus a struct carrying one pathing type.
 */
using System.Collections.Generic;

public struct ObstructionArgs
{
    public PathingTypes type;

    public ObstructionArgs(PathingTypes type)
    {
        this.type = type;
    }
}

[System.Serializable]
public class NodePath
{
    public bool isValid;
    public List<Node> nodes = new List<Node>();

    public Node Goal
    {
        // Graph.GetPath fills nodes goal first; it throws on an empty list.
        get { return nodes[0]; }
    }

    public float TotalDistance
    {
        get
        {
            // Adds the first connection from each node to the next; a pair with none adds 0, and
            // fewer than two nodes total 0.
            float dist = 0.0f;
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                foreach (NodeConnection con in nodes[i].connections)
                {
                    if (con.to == nodes[i + 1])
                    {
                        dist += con.distance;
                        break;
                    }
                }
            }

            return dist;
        }
    }
}
