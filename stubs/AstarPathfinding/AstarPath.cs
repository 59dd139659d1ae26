// Stand-in for the A* Pathfinding Project's AstarPath, AstarData and heuristic settings: holds two grid graphs; all graph work is done at once.
using System.Linq;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	static AstarPath current;

	// The game's scenes held one; here it is made on first use.
	public static AstarPath active
	{
		get
		{
			if (current == null)
				current = new GameObject("A*").AddComponent<AstarPath>();
			return current;
		}
	}

	public AstarData data = new AstarData();
	public EuclideanEmbedding euclideanEmbedding = new EuclideanEmbedding();

	// Scans and updates finish inside the call, so nothing is ever pending.
	public bool IsAnyWorkItemInProgress { get { return false; } }

	void Awake()
	{
		current = this;
	}

	public void UpdateGraphs(GraphUpdateObject ob)
	{
		foreach (GridGraph g in data.graphs)
			g.Apply(ob);
	}

	public void FlushWorkItems() { }

	// Seeker.StartPath computes its path before it returns.
	public static void BlockUntilCalculated(Path p) { }

	// Nearest suitable node over all graphs. The nearest graphs, and among them the smaller,
	// are searched first, so that the bound they set cuts the search of the others short.
	internal GraphNode GetNearest(Vector3 pos, NNConstraint nn)
	{
		GraphNode best = null;
		float bestDist = float.PositiveInfinity;
		foreach (GridGraph g in data.graphs.OrderBy(g => g.OffGrid(pos)).ThenBy(g => g.Count))
		{
			GraphNode n = g.Nearest(pos, nn, ref bestDist);
			if (n != null)
				best = n;
		}
		return best;
	}
}

namespace Pathfinding
{
	public class AstarData
	{
		public static AstarPath active { get { return AstarPath.active; } }

		// LevelGenerator uses graph 0 for the level and graph 1 for the map previews.
		public GridGraph[] graphs = { new GridGraph(), new GridGraph() };
		public GridGraph gridGraph { get { return graphs[0]; } }
	}

	public enum HeuristicOptimizationMode { None, Random }

	// Kept, not used: paths use the plain Euclidean heuristic.
	public class EuclideanEmbedding
	{
		public HeuristicOptimizationMode mode;
	}
}
