// Stand-in for the A* Pathfinding Project's Seeker and Path: A* over the walkable grid nodes whose tags the seeker may cross.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	// Paths are not pooled, so Claim and Release only mark use.
	public class Path
	{
		public List<GraphNode> path = new List<GraphNode>();
		public List<Vector3> vectorPath = new List<Vector3>();

		public void Claim(object o) { }

		public void Release(object o, bool silent = false) { }

		public float GetTotalLength()
		{
			float length = 0;
			for (int i = 1; i < vectorPath.Count; i++)
				length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
			return length;
		}
	}

	public class Seeker : MonoBehaviour
	{
		static int searches;

		// One bit per tag; every tag by default.
		public int traversableTags = -1;

		// The path is computed, and the callback called, before StartPath returns (Agent and the
		// LevelGenerator both work with that), so the seeker is always done.
		public bool IsDone()
		{
			return true;
		}

		// From the nearest usable node to start to the nearest usable node to end (on the same
		// graph); path and vectorPath stay empty when no route joins them.
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			Path p = new Path();
			NNConstraint nn = new NNConstraint { tags = traversableTags };
			GraphNode from = AstarPath.active.GetNearest(start, nn);
			float dist = float.PositiveInfinity;
			GraphNode to = from == null ? null : from.Graph.Nearest(end, nn, ref dist);
			if (to != null)
				Search(from, to, p);
			if (callback != null)
				callback(p);
			return p;
		}

		void Search(GraphNode from, GraphNode to, Path p)
		{
			int id = ++searches;
			Vector3 goal = (Vector3)to.position;
			PriorityQueue<GraphNode, float> open = new PriorityQueue<GraphNode, float>();
			from.searchId = id; from.g = 0; from.parent = null; from.closed = false;
			open.Enqueue(from, Vector3.Distance((Vector3)from.position, goal));
			while (open.Count > 0)
			{
				GraphNode n = open.Dequeue();
				if (n.closed)
					continue;
				if (n == to)
					break;
				n.closed = true;
				Vector3 pos = (Vector3)n.position;
				n.GetConnections(c =>
				{
					if (((traversableTags >> (int)c.Tag) & 1) == 0)
						return;
					Vector3 cpos = (Vector3)c.position;
					float g = n.g + Vector3.Distance(pos, cpos);
					if (c.searchId != id)
					{
						c.searchId = id; c.closed = false;
					}
					else if (c.closed || g >= c.g)
						return;
					c.g = g; c.parent = n;
					open.Enqueue(c, g + Vector3.Distance(cpos, goal));
				});
			}
			if (to.searchId != id)
				return;
			for (GraphNode n = to; n != null; n = n.parent)
				p.path.Add(n);
			p.path.Reverse();
			foreach (GraphNode n in p.path)
				p.vectorPath.Add((Vector3)n.position);
		}
	}
}
