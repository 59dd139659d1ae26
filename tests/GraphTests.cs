using System.Collections.Generic;
using System.Linq;
using TALSALIX;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the enemies' level rests on: room graph paths (Graph.GetPath with the Heuristic
/// classes) and the enemy pools drawn from the EnemyLibrary.
/// </summary>
public class GraphTests : GameTest
{
	// A room graph as LevelGenerator.CreateRoomGraph makes it: a node per room, and each room
	// connection joined from both rooms (ConnectTo puts a connection on both nodes). Start S and
	// goal G are joined by a short route of three nodes a, b, c and a long one through e; x is
	// joined to nothing.
	readonly Graph graph = ScriptableObject.CreateInstance<Graph>();
	readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();

	public GraphTests()
	{
		Add("S", 0, 0); Add("a", 2.5f, 1); Add("b", 5, 1); Add("c", 7.5f, 1); Add("G", 10, 0);
		Add("e", 5, 6); Add("x", 5, -6);
		foreach (var (from, to) in new[] { ("S", "a"), ("a", "b"), ("b", "c"), ("c", "G"), ("S", "e"), ("e", "G") })
		{
			nodes[from].ConnectTo(nodes[to]);
			nodes[to].ConnectTo(nodes[from]);
		}
	}

	void Add(string name, float x, float z)
	{
		var node = new GameObject(name).AddComponent<Node>();
		node.transform.position = new Vector3(x, 0, z);
		graph.AddNode(node);
		nodes[name] = node;
	}

	string Route(NodePath path) => string.Concat(path.nodes.Select(n => nodes.First(p => p.Value == n).Key));

	[Fact]
	public void Path_is_the_shortest_route_and_its_goal_is_the_goal()
	{
		NodePath path = graph.GetPath(nodes["S"], nodes["G"]);

		// The nodes run from the goal back to the start.
		Assert.True(path.isValid);
		Assert.Equal("GcbaS", Route(path));
		Assert.Same(nodes["G"], path.Goal);
		Assert.Equal(2.5f * 2 + 2 * System.Math.Sqrt(2.5f * 2.5f + 1), path.TotalDistance, 3);

		// Back the other way, over the connections the other rooms made.
		Assert.Equal("SabcG", Route(graph.GetPath(nodes["G"], nodes["S"])));

		NodePath none = graph.GetPath(nodes["S"], nodes["x"]);
		Assert.False(none.isValid);
		Assert.Same(nodes["x"], none.Goal);
	}

	// FlankPath given the direct route's nodes sends the path around them; ShortestPath adds
	// each node's squared distance to the goal, so the route of fewer nodes wins.
	[Theory]
	[InlineData("flank", "GeS")]
	[InlineData("shortest", "GeS")]
	public void Heuristics_steer_the_path(string kind, string route)
	{
		Heuristic heuristic = kind == "flank" ? new FlankPath(new HashSet<Node> { nodes["a"], nodes["b"], nodes["c"] }) : new ShortestPath();
		NodePath path = graph.GetPath(nodes["S"], nodes["G"], PathingTypes.All, heuristic);
		Assert.True(path.isValid);
		Assert.Equal(route, Route(path));
	}
}

/// <summary>
/// EnemyLibrary.GetPool, as Session.GetLevelOptions draws a level's enemies from the run's copy
/// of the library (EnemyLibrary.Create), and OnEnemyPoolSelected, as Session.LevelSelected calls it.
/// </summary>
public class EnemyPoolTests : GameTest
{
	static ShipData Type(int level, string name)
	{
		var sd = ScriptableObject.CreateInstance<ShipData>();
		sd.name = name;
		sd.level = level;
		sd.spawnParams.weight = 1f;
		return sd;
	}

	static EnemyLibrary Library(IEnumerable<ShipData> enemies, IEnumerable<ShipData> treasure)
	{
		var source = ScriptableObject.CreateInstance<EnemyLibrary>();
		Get<List<ShipData>>(source, "enemies").AddRange(enemies);
		Get<List<ShipData>>(source, "treasure").AddRange(treasure);
		return EnemyLibrary.Create(source);
	}

	// Enemies: one to three types within min(difficulty, 4) levels of the difficulty.
	// Wildcards: every enemy from difficulty - 1 to difficulty + 5. Treasure: three to five
	// types at most min(difficulty + 1, 5) levels above it.
	[Theory]
	[InlineData(2)]
	[InlineData(6)]
	public void Pool_takes_the_types_near_the_difficulty(int difficulty)
	{
		var enemies = Enumerable.Range(0, 13).Select(l => Type(l, "E" + l)).ToList();
		var treasure = Enumerable.Range(0, 13).Select(l => Type(l, "T" + l)).ToList();
		var library = Library(enemies, treasure);
		Random.InitState(7);

		for (int i = 0; i < 40; i++)
		{
			EnemyPool pool = library.GetPool(difficulty);

			var picked = pool.GetEnemies();
			Assert.InRange(picked.Count, 1, 3);
			Assert.Equal(picked.Count, picked.Distinct().Count());
			Assert.All(picked, sd => Assert.InRange(sd.level, difficulty - Mathf.Min(difficulty, 4), difficulty + Mathf.Min(difficulty, 4)));

			Assert.Equal(enemies.Where(sd => sd.level >= difficulty - 1 && sd.level <= difficulty + 5), pool.GetWildcards());

			var drawn = Enumerable.Range(0, 30).Select(_ => pool.GetTreasure()).Distinct().ToList();
			Assert.InRange(drawn.Count, 1, 5);
			Assert.All(drawn, sd => Assert.True(sd.level <= difficulty + Mathf.Min(difficulty + 1, 5)));
		}
	}

	// With no type in the window, every type is a candidate; the types of the pool chosen last
	// weigh a quarter in the next draw.
	[Fact]
	public void Pool_falls_back_to_all_types_and_damps_the_last_chosen()
	{
		var far = Type(9, "far");
		var library = Library(new[] { far }, new[] { Type(1, "T") });
		Assert.Equal(new[] { far }, library.GetPool(1).GetEnemies());

		var a = Type(2, "a");
		var b = Type(2, "b");
		library = Library(new[] { a, b }, new[] { Type(1, "T") });
		Random.InitState(3);
		int Alone(ShipData sd) => Enumerable.Range(0, 600).Select(_ => library.GetPool(2).GetEnemies())
			.Count(p => p.Count == 1 && p[0] == sd);

		int before = Alone(a);
		EnemyPool chosen;
		do chosen = library.GetPool(2); while (chosen.GetEnemies().Contains(b));
		library.OnEnemyPoolSelected(chosen);
		int after = Alone(a);
		Assert.True(after < before * 0.6f, $"a alone {before} times before, {after} after");
	}
}
