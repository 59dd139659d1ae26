using System.Collections.Generic;
using TALSALIX;

namespace TALSALIX
{
    /// <summary>
    /// Accepts a node connection and returns a cost to travel that connection
    /// Allows us to inject behavioral modifications into otherwise static or black box logic that's leveraged in many places
    /// </summary>
    public abstract class Heuristic
    {
        /// <summary>
        /// The returned cost is added on top of the connection distance in Graph.GetPath, so
        /// returning 0 leaves that edge unchanged.
        /// </summary>
        public abstract float CalculateCost(NodeConnection connection, Node goal);
    }
}

/// <summary>
/// This decorator places a high penalty on directly confronting the player, so it forces a more sofisticated path around
/// The given nodes are penalized, for example if the player is picking off the AI from cover
/// </summary>
public class FlankPath : Heuristic
{
    private HashSet<Node> directPathNodes;

    public FlankPath(HashSet<Node> directPathNodes)
    {
        this.directPathNodes = directPathNodes;
    }

    public override float CalculateCost(NodeConnection connection, Node goal)
    {
        if (directPathNodes.Contains(connection.to))
        {
            // The extra cost is added only on edges that enter a penalised node. This triples that
            // edge's effective length.
            return connection.distance * 2.0f;
        }

        return 0.0f;
    }
}

/// <summary>
/// Adds the squared distance to the goal to the cost, favouring the shortest path
/// </summary>
public class ShortestPath : Heuristic
{
    public override float CalculateCost(NodeConnection connection, Node goal)
    {
        // The squared distance can be far larger than the edge distances, so on large maps it
        // dominates the path cost and the search behaves close to greedy.
        return (connection.to.transform.position - goal.transform.position).sqrMagnitude;
    }
}

public class ShortestPathRandom : Heuristic
{
    private float randomPower;

    public ShortestPathRandom(float randomPower)
    {
        this.randomPower = randomPower;
    }

    public override float CalculateCost(NodeConnection connection, Node goal)
    {
        float value = (connection.to.transform.position - goal.transform.position).sqrMagnitude;
        // A randomPower of 0.2 scales the cost by a factor between 0.8 and 1.2; values above 1 can
        // make the cost negative.
        value *= 1.0f + UnityEngine.Random.Range(-randomPower, randomPower);
        return value;
    }
}
