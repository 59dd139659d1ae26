// Stand-in for the A* Pathfinding Project's grid graph: GridGraph, GraphNode, Int3, NNConstraint, NNInfoInternal, GraphUpdateObject, GraphCollision.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public enum NumNeighbours { Four, Eight }

	// Kept, not used: physics finds nothing, so every scanned node is walkable.
	public class GraphCollision
	{
		public bool collisionCheck, heightCheck;
		public float diameter, height, thickRaycastDiameter;
	}

	// Node positions in millimetres.
	public struct Int3
	{
		public const int Precision = 1000;
		public int x, y, z;

		public Int3(int x, int y, int z)
		{
			this.x = x; this.y = y; this.z = z;
		}

		public Int3(Vector3 v) : this((int)Math.Round(v.x * Precision), (int)Math.Round(v.y * Precision), (int)Math.Round(v.z * Precision)) { }

		public static explicit operator Vector3(Int3 i)
		{
			return new Vector3(i.x / (float)Precision, i.y / (float)Precision, i.z / (float)Precision);
		}
	}

	public struct NNInfoInternal
	{
		public GraphNode node;
	}

	// A new constraint asks for a walkable node with any tag.
	public class NNConstraint
	{
		public bool constrainWalkability = true, walkable = true, constrainTags = true;
		public int tags = -1;

		internal bool Suitable(GraphNode n)
		{
			return (!constrainWalkability || n.Walkable == walkable) && (!constrainTags || ((tags >> (int)n.Tag) & 1) != 0);
		}
	}

	// Applied to every node whose centre lies inside bounds (seen from above).
	public class GraphUpdateObject
	{
		public Bounds bounds;
		public bool modifyWalkability, setWalkability;
	}

	public class GraphNode
	{
		static readonly int[] dx = { 1, 0, -1, 0, 1, -1, -1, 1 };
		static readonly int[] dz = { 0, 1, 0, -1, 1, 1, -1, -1 };

		readonly GridGraph graph;
		readonly int x, z;
		public Int3 position;
		public uint Tag;
		public bool Walkable = true;
		// A* search state, valid while searchId is the current search's id.
		internal float g;
		internal GraphNode parent;
		internal int searchId;
		internal bool closed;

		internal GraphNode(GridGraph graph, int x, int z, Vector3 pos)
		{
			this.graph = graph; this.x = x; this.z = z;
			position = new Int3(pos);
		}

		internal GridGraph Graph { get { return graph; } }

		// The 4 or 8 walkable neighbours of a walkable node; a diagonal needs both sides it passes walkable.
		public void GetConnections(Action<GraphNode> action)
		{
			if (!Walkable)
				return;
			int count = graph.neighbours == NumNeighbours.Four ? 4 : 8;
			for (int i = 0; i < count; i++)
			{
				GraphNode n = graph.At(x + dx[i], z + dz[i]);
				if (n == null || !n.Walkable)
					continue;
				if (i >= 4 && !(Free(i - 4) && Free((i - 3) % 4)))
					continue;
				action(n);
			}
		}

		bool Free(int dir)
		{
			GraphNode n = graph.At(x + dx[dir], z + dz[dir]);
			return n != null && n.Walkable;
		}
	}

	public class GridGraph
	{
		public Vector3 center;
		public int width, depth;
		public float nodeSize = 1;
		public NumNeighbours neighbours = NumNeighbours.Eight;
		public GraphCollision collision = new GraphCollision();
		GraphNode[] nodes = new GraphNode[0];

		public void SetDimensions(int width, int depth, float nodeSize)
		{
			this.width = width; this.depth = depth; this.nodeSize = nodeSize;
		}

		// Lays width x depth square nodes on the XZ plane around center, all walkable with tag 0.
		public void Scan()
		{
			nodes = new GraphNode[width * depth];
			for (int z = 0; z < depth; z++)
				for (int x = 0; x < width; x++)
					nodes[z * width + x] = new GraphNode(this, x, z, center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, 0, (z + 0.5f - depth * 0.5f) * nodeSize));
		}

		internal GraphNode At(int x, int z)
		{
			return x < 0 || z < 0 || x >= width || z >= depth ? null : nodes[z * width + x];
		}

		public void GetNodes(Action<GraphNode> action)
		{
			foreach (GraphNode n in nodes)
				action(n);
		}

		public NNInfoInternal GetNearest(Vector3 pos)
		{
			return GetNearest(pos, null);
		}

		// The nearest node that nn allows (any node without nn); node is null when there is none.
		public NNInfoInternal GetNearest(Vector3 pos, NNConstraint nn)
		{
			float dist = float.PositiveInfinity;
			return new NNInfoInternal { node = Nearest(pos, nn, ref dist) };
		}

		public NNInfoInternal GetNearestForce(Vector3 pos, NNConstraint nn)
		{
			return GetNearest(pos, nn);
		}

		public List<GraphNode> GetNodesInRegion(Bounds b)
		{
			List<GraphNode> list = new List<GraphNode>();
			Vector3 min = b.min, max = b.max;
			foreach (GraphNode n in nodes)
			{
				Vector3 p = (Vector3)n.position;
				if (p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z)
					list.Add(n);
			}
			return list;
		}

		internal void Apply(GraphUpdateObject ob)
		{
			if (ob.modifyWalkability)
				foreach (GraphNode n in GetNodesInRegion(ob.bounds))
					n.Walkable = ob.setWalkability;
		}

		// The nearest allowed node closer than maxDist, which it lowers to the distance found.
		// Rings of cells are searched outward from the cell under pos clamped onto the grid (p');
		// a node n in ring r is then at least sqrt(|pos - p'|^2 + ((r - 1) * nodeSize)^2) away.
		internal GraphNode Nearest(Vector3 pos, NNConstraint nn, ref float maxDist)
		{
			if (nodes.Length == 0)
				return null;
			float off = OffGrid(pos);
			int cx = Cell(pos.x - center.x, width), cz = Cell(pos.z - center.z, depth);
			GraphNode best = null;
			for (int r = 0; r <= Math.Max(width, depth); r++)
			{
				float ring = Math.Max(0, r - 1) * nodeSize;
				if (off * off + ring * ring > maxDist * maxDist)
					break;
				for (int x = cx - r; x <= cx + r; x++)
				{
					Check(At(x, cz - r), pos, nn, ref best, ref maxDist);
					if (r > 0)
						Check(At(x, cz + r), pos, nn, ref best, ref maxDist);
				}
				for (int z = cz - r + 1; z <= cz + r - 1; z++)
				{
					Check(At(cx - r, z), pos, nn, ref best, ref maxDist);
					Check(At(cx + r, z), pos, nn, ref best, ref maxDist);
				}
			}
			return best;
		}

		// Distance on the XZ plane from pos to the rectangle of node centres.
		internal float OffGrid(Vector3 pos)
		{
			float hx = (width - 1) * 0.5f * nodeSize, hz = (depth - 1) * 0.5f * nodeSize;
			float ox = Math.Max(Math.Abs(pos.x - center.x) - hx, 0), oz = Math.Max(Math.Abs(pos.z - center.z) - hz, 0);
			return (float)Math.Sqrt(ox * ox + oz * oz);
		}

		internal int Count { get { return nodes.Length; } }

		int Cell(float offset, int count)
		{
			return Math.Clamp((int)Math.Floor(offset / nodeSize + count * 0.5f), 0, count - 1);
		}

		static void Check(GraphNode n, Vector3 pos, NNConstraint nn, ref GraphNode best, ref float maxDist)
		{
			if (n == null || (nn != null && !nn.Suitable(n)))
				return;
			float d = Vector3.Distance(pos, (Vector3)n.position);
			if (d < maxDist)
			{
				maxDist = d;
				best = n;
			}
		}
	}
}
