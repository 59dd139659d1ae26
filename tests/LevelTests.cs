using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The level choice with its map previews, the level's generation behind the loading
// screen, the intro.
public class LevelTests : GameTest, IDisposable
{
	public void Dispose() { Host.sceneBuilder = null; }

	static void Click(string label) { Program.Run("click " + label); }

	[Fact]
	public void A_chosen_mission_is_previewed_then_generated_behind_the_loading_screen_and_introduced()
	{
		Content.Run();
		Host.Run(0.25f);
		Click("Play");
		Click("Normal");
		Click("Play");
		Host.Run(1f);
		HLevel card = UnityEngine.Object.FindObjectsOfType<HLevel>().First(c => !Get<Level>(c, "level").isHidden);
		Level level = Get<Level>(card, "level");

		// Selecting a card (pointer or pad) shows its map: an image per room.
		EventSystem.current.SetSelectedGameObject(null);
		EventSystem.current.SetSelectedGameObject(card.gameObject);
		Host.Run(0.25f);
		Map map = UnityEngine.Object.FindObjectOfType<HMap>().GetComponentInChildren<Map>();
		Assert.Same(level.map, map);
		Assert.Equal(level.location.layout.rooms.Count, map.transform.childCount);

		card.GetComponent<Button>().onClick.Invoke();
		Host.Run(0.25f);
		Assert.Same(level, Composer.Level);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<HLoadingScreen>());
		Host.Run(2f);

		Assert.Null(UnityEngine.Object.FindObjectOfType<HLoadingScreen>());
		Assert.Equal(2, level.rooms.Count);
		Assert.NotEmpty(level.rooms[0].portals.Intersect(level.rooms[1].portals));
		Assert.Equal(level.playerSpawn, GameManager.Instance.Players[0].Ship.transform.position);
		Host.Run(2f);
		string screen = Program.Show();
		Assert.Contains("MISSION 1", screen);
		// The location's name from the Level table, not its raw name.
		Assert.Contains(Singleton<StringPool>.Instance.Get("Level", level.location.name).ToUpper(), screen);
		var errors = log.Where(l => l.StartsWith("Exception")).Distinct().ToList();
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	// A one-room level of the layout's room, its map made as the level menu's previews are.
	static Room Preview(RoomLayout room, int seed)
	{
		LevelLayout layout = ScriptableObject.CreateInstance<LevelLayout>();
		layout.rooms.Add(room);
		var level = new Level { location = Content.Place("Test", 1, layout), environment = Content.Setting("Test"), seed = seed };
		LevelGenerator.Instance.GenerateMapLevel(level);
		return level.rooms.Single();
	}

	// The room graph's nodes of the tag that one flood through that tag reaches from the first.
	static int Reached(uint tag, out int all)
	{
		var nodes = new List<GraphNode>();
		AstarPath.active.data.graphs[1].GetNodes(n => { if (n.Tag == tag) nodes.Add(n); });
		all = nodes.Count;
		var seen = new HashSet<GraphNode> { nodes[0] };
		var open = new Stack<GraphNode>(seen);
		while (open.Count > 0)
			open.Pop().GetConnections(c => { if (c.Tag == tag && seen.Add(c)) open.Push(c); });
		return seen.Count;
	}

	[Theory]
	[InlineData(Delaunay.KruskalType.MINIMUM, 1)]
	[InlineData(Delaunay.KruskalType.MAXIMUM, 2)]
	public void A_room_carves_paths_along_the_spanning_tree_that_join_all_its_floor_islands(Delaunay.KruskalType span, int seed)
	{
		RoomLayout layout = Content.Layout(1).rooms[0];
		layout.sizeMin = layout.sizeMax = new Vector2Int(16, 16);
		layout.spanType = span;
		Content.Scene1();
		Room room = Preview(layout, seed);

		// Several islands (one roam point each), all joined into one floor.
		Assert.True(room.roamPath.Length > 3);
		Assert.All(room.roamPath, p => Assert.Equal((uint)Level.NodeTags.Floor, AstarPath.active.data.graphs[1].GetNearest(p.transform.position).node.Tag));
		Assert.Equal(Reached((uint)Level.NodeTags.Floor, out int floor), floor);
	}

	[Fact]
	public void A_centre_mask_keeps_the_floor_islands_in_the_middle_half_of_a_long_room()
	{
		RoomLayout layout = Content.Layout(1).rooms[0];
		layout.sizeMin = layout.sizeMax = new Vector2Int(12, 6);
		layout.floorDensity = 0.4f;
		layout.floorSize = 1;
		layout.maskType = MaskTypes.Center;
		layout.maskMin = 0;
		layout.maskMax = 0.5f;
		Content.Scene1();

		for (int seed = 0; seed < 4; seed++)
		{
			Room room = Preview(layout, seed);
			var offsets = room.roamPath.Select(p => p.transform.position - room.transform.position).ToList();
			// On each axis the islands reach the edge of the middle half (within a tile, 2 units)
			// and never pass it.
			Assert.InRange(offsets.Max(d => Mathf.Abs(d.x)), room.Size.x * 0.25f - 1.99f, room.Size.x * 0.25f);
			Assert.InRange(offsets.Max(d => Mathf.Abs(d.z)), room.Size.y * 0.25f - 1.99f, room.Size.y * 0.25f);
		}
	}

	[Fact]
	public void Scenery_of_the_levels_difficulty_is_drawn_most()
	{
		var pool = ScriptableObject.CreateInstance<SceneryPool>();
		var entry = typeof(SceneryPool).GetNestedType("Entry", System.Reflection.BindingFlags.NonPublic);
		var pieces = new[] { Content.Piece(SceneryTypes.Floor), Content.Piece(SceneryTypes.Floor) };
		pieces[0].level = 1;
		pieces[1].level = 4;
		var entries = Get<System.Collections.IList>(pool, "entries");
		foreach (Scenery piece in pieces)
		{
			object e = Activator.CreateInstance(entry);
			entry.GetField("prefab").SetValue(e, piece);
			entry.GetField("weight").SetValue(e, 1f);
			entries.Add(e);
		}
		// The level being built (Composer.Level) is of difficulty 1.
		Set(Composer.Instance, "level", new Level { difficulty = 1 });

		UnityEngine.Random.InitState(1);
		WeightedList<Scenery> table = pool.GetTable();
		int matching = Enumerable.Range(0, 100).Count(i => table.GetRandomElement() == pieces[0]);
		Assert.InRange(matching, 65, 95);
	}
}
