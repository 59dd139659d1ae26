// Stand-in for the Delaunay/Voronoi library (as3delaunay port): spanning trees over the Delaunay triangulation of the sites, which NetTopologySuite computes.
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;
using UnityEngine;

namespace Delaunay
{
	public enum KruskalType { MINIMUM, MAXIMUM }

	public class Voronoi
	{
		readonly List<Geo.LineSegment> edges = new List<Geo.LineSegment>();

		// colors and plotBounds are not needed for the spanning trees.
		public Voronoi(List<Vector2> points, List<uint> colors, Rect plotBounds)
		{
			if (points.Count < 2)
				return;
			Coordinate[] coords = new Coordinate[points.Count];
			for (int i = 0; i < coords.Length; i++)
				coords[i] = new Coordinate(points[i].x, points[i].y);
			DelaunayTriangulationBuilder builder = new DelaunayTriangulationBuilder();
			builder.SetSites(coords);
			Geometry lines = builder.GetEdges(new GeometryFactory());
			for (int i = 0; i < lines.NumGeometries; i++)
			{
				Coordinate[] c = lines.GetGeometryN(i).Coordinates;
				edges.Add(new Geo.LineSegment(new Vector2((float)c[0].X, (float)c[0].Y), new Vector2((float)c[1].X, (float)c[1].Y)));
			}
		}

		// Kruskal over the Delaunay edges weighted by length: the shortest (MINIMUM) or longest
		// (MAXIMUM) edges that join all sites without a cycle.
		public List<Geo.LineSegment> SpanningTree(KruskalType type = KruskalType.MINIMUM)
		{
			List<Geo.LineSegment> sorted = new List<Geo.LineSegment>(edges);
			sorted.Sort((a, b) => Length(a).CompareTo(Length(b)));
			if (type == KruskalType.MAXIMUM)
				sorted.Reverse();
			Dictionary<Vector2, Vector2> parent = new Dictionary<Vector2, Vector2>();
			List<Geo.LineSegment> tree = new List<Geo.LineSegment>();
			foreach (Geo.LineSegment e in sorted)
			{
				Vector2 r0 = Root(parent, e.p0.Value), r1 = Root(parent, e.p1.Value);
				if (r0.Equals(r1))
					continue;
				parent[r0] = r1;
				tree.Add(e);
			}
			return tree;
		}

		static float Length(Geo.LineSegment e)
		{
			return Vector2.Distance(e.p0.Value, e.p1.Value);
		}

		static Vector2 Root(Dictionary<Vector2, Vector2> parent, Vector2 v)
		{
			while (parent.TryGetValue(v, out Vector2 up))
				v = up;
			return v;
		}
	}
}

namespace Delaunay.Geo
{
	public class LineSegment
	{
		public Vector2? p0, p1;

		public LineSegment(Vector2? p0, Vector2? p1)
		{
			this.p0 = p0; this.p1 = p1;
		}
	}
}
