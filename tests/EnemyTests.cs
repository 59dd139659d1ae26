using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemies: the Spawner, AIShip with its network, and the agents' A* paths.
/// </summary>
public class EnemyTests : GameTest
{
	// A stationary ship makes the ground within a tile (LevelScale 2) around it unwalkable until
	// it despawns; a ship's agent asked for a path (as AIShip.MoveTo asks) gets its Seeker's path
	// to the goal.
	[Fact]
	public void A_stationary_ship_blocks_the_ground_around_it_and_an_agent_gets_its_path()
	{
		Content.Assets();
		Content.Scene1();
		// The level's play graph: 15 x 15 nodes a unit apart, all floor.
		GridGraph graph = AstarPath.active.data.gridGraph;
		graph.center = Vector3.zero;
		graph.SetDimensions(15, 15, 1);
		graph.Scan();
		graph.GetNodes(n => n.Tag = (uint)Level.NodeTags.Floor);
		ShipData turret = Content.Ship(ShipClasses.Common);
		turret.movementType = MovementTypes.Stationary;
		Ship blocker = Ship.Create(turret, Vector3.zero, Quaternion.identity, Composer.EnemyTeam);
		Ship ship = Ship.Create(Content.Ship(ShipClasses.Common), Vector3.left * 5, Quaternion.identity, Composer.EnemyTeam);

		var blocked = new List<Vector3>();
		graph.GetNodes(n => { if (!n.Walkable) blocked.Add((Vector3)n.position); });
		Assert.Equal(9, blocked.Count);
		Assert.All(blocked, p => Assert.True(Mathf.Abs(p.x) <= 1 && Mathf.Abs(p.z) <= 1, p.ToString()));

		ship.Agent.GetPath(Vector3.right * 5);
		Host.Run(0.1f);
		Assert.Equal(Vector3.right * 5, Get<Path>(ship.Agent, "path").vectorPath[^1]);

		blocker.Despawn();
		graph.GetNodes(n => Assert.True(n.Walkable));
	}

	// --- content for the spawner and the AI ---

	static AIData Brain(AIProfiles profile)
	{
		var ad = ScriptableObject.CreateInstance<AIData>();
		ad.profile = profile;
		ad.thinkTime = Content.Value(0.2f);
		ad.minRange = Content.Value(5f);
		ad.maxRange = Content.Value(20f);
		ad.sightRange = Content.Value(40f);
		ad.hearingRange = Content.Value(20f);
		ad.fov = Content.Value(120f);
		ad.searchTime = Content.Value(3f);
		ad.firingData = ScriptableObject.CreateInstance<FiringData>();
		ad.firingData.burstTime = ad.firingData.burstDelay = 1f;
		ad.firingData.burstWeight = 0.5f;
		return ad;
	}

	// An enemy type that turns but holds its place (so it stays in the room it came to).
	static ShipData Enemy(float radius = 1f)
	{
		var sd = Content.Ship(ShipClasses.Common);
		sd.movement = Content.Movement(0f, 360f);
		sd.level = 1;
		sd.modelData.collisionRadius = radius;
		sd.aiData = Brain(AIProfiles.Mook);
		sd.aiData.flags.minelayer = true; // keeps it out of formations, whose room is found through physics
		return sd;
	}

	// A room at pos: a trigger box on the room layer, spawn points in a ring around it.
	static Room MakeRoom(int id, Vector3 pos, int points, float spawnValue, float spawnDensity)
	{
		var go = new GameObject("Room " + id);
		go.layer = 20;
		go.transform.position = pos;
		go.AddComponent<BoxCollider>().size = new Vector3(16, 4, 16);
		var room = go.AddComponent<Room>();
		room.Id = id;
		room.layout = new RoomLayout { spawnValue = spawnValue, spawnDensity = spawnDensity };
		for (int i = 0; i < points; i++)
			room.spawnPoints.Add(pos + Quaternion.Euler(0, i * 360f / points, 0) * Vector3.forward * 5f);
		return room;
	}

	static void Connect(Room a, Room b)
	{
		a.connections[b] = new RoomConnection(a, b);
		b.connections[a] = new RoomConnection(b, a);
	}

	// A level of rooms on a floor grid (as the generator tags it), held by a Composer that is not
	// running a session.
	static Level MakeLevel(params ShipData[] enemies)
	{
		Random.InitState(3); // the same rolls each run (orbitors, 3% a ship, are not built here)
		// The content's names beside the game's text tables.
		var strings = (StringPool)Content.Prefab(typeof(StringPool), "StringPool");
		var tables = new List<TextAsset> { new TextAsset("Common ship=Drone\n") { name = "Actors" } };
		foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Text"), "*.txt"))
			tables.Add(new TextAsset(System.IO.File.ReadAllText(file)) { name = System.IO.Path.GetFileNameWithoutExtension(file) });
		Set(strings, "textAssets", tables);
		strings.gameObject.SetActive(true);
		Scene0.Build();
		Host.Frame();
		var fx = Content.DressedAssets().fx;
		Get<List<MeshData>>(fx.debris, "models").Add(Content.Mesh());
		fx.blast.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Blank"));
		Content.Palette();
		var grid = AstarPath.active.data.gridGraph;
		grid.center = new Vector3(20, 0, 0);
		grid.SetDimensions(60, 20, 1f);
		grid.Scan();
		grid.GetNodes(n => n.Tag = PathingHelper.floorTag);
		var table = new WeightedList<ShipData>();
		foreach (var e in enemies) table.AddItem(e, 1f);
		var level = new Level
		{
			difficulty = 1, enemyDensity = 1f, treasureDensity = 0f,
			enemyPool = new EnemyPool(table, new List<ShipData>(), new List<ShipData>(), new WeightedList<ShipData>(), Content.Ship(ShipClasses.Structure), Content.Ship(ShipClasses.Structure)),
		};
		var generator = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
		generator.levelSize = 100;
		generator.nodeDensity = 1;
		// The loot's bonuses: data sprays of 1, 5, 10 and 50, and the others.
		float[] values = { 1, 5, 10, 50 };
		int k = 0;
		foreach (var field in typeof(Loot).GetFields())
			if (field.FieldType == typeof(BonusData))
			{
				var bd = ScriptableObject.CreateInstance<BonusData>();
				bd.name = bd.tag = field.Name;
				bd.bonusType = field.Name.StartsWith("data") ? BonusTypes.Data : BonusTypes.Hull;
				bd.bonusValue = field.Name.StartsWith("data") ? values[k++] : 1;
				bd.model = Content.Mesh();
				field.SetValue(Loot.Instance, bd);
			}
		var composer = new GameObject("Composer").AddComponent<Composer>();
		composer.enabled = false;
		Set(composer, "level", level);
		return level;
	}

	static Ship Player(Room room)
	{
		var ship = Ship.Create(Content.Ship(ShipClasses.Player, Content.Gun()), room.transform.position, Quaternion.identity, Composer.PlayerTeam);
		var player = Singleton<GameManager>.Instance.Players[0];
		player.ShipID = ship.ID;
		player.canvas = Object.FindObjectOfType<Canvas>(); // as SetupPlayer gives it
		Enter(ship, room);
		return ship;
	}

	// Physics finds nothing: the room's trigger is reached through the call Unity makes.
	static void Enter(Ship ship, Room room)
	{
		typeof(Ship).GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(ship, new object[] { room.Collider });
	}

	// A hit as a weapon of `source` lands it (the call a projectile makes).
	static void Hit(Ship target, Ship source, float damage)
	{
		var wd = Content.Gun();
		wd.damage = Content.Value(damage);
		var wp = new WeaponPacket();
		wp.Update(wd, source.ShipData, source.ShipClass, new WeaponModifier(), source.ID, 0, source.Team, false, Color.white, 0f, false);
		target.ReceiveDamage(wp, new ImpactPacket(target.transform.position, Vector3.forward, Vector3.back, 9, target.transform.position, 20f));
	}

	// A level's arena between two rooms (so waves come to it, not to a neighbour): 16 spawn
	// points (room power 16 * 0.5 = 8), spawn value 2, room density 0.125 (two static enemies),
	// treasure (three containers); the player in it.
	Level Arena(ShipData enemy, out Room arena, out Ship player, int points = 16, float density = 0.125f)
	{
		var level = MakeLevel(enemy);
		var start = MakeRoom(0, Vector3.zero, 4, 0, 0);
		arena = MakeRoom(1, new Vector3(20, 0, 0), points, 2f, density);
		arena.layout.treasure = true;
		var exit = MakeRoom(2, new Vector3(40, 0, 0), 4, 0, 0);
		Connect(start, arena);
		Connect(arena, exit);
		level.rooms.AddRange(new[] { start, arena, exit });
		player = Player(arena);
		return level;
	}

	// As Composer.InitLevel starts it, on the composer's object.
	static Spawner StartSpawner(Level level, System.Action onCompleted)
	{
		var spawner = Object.FindObjectOfType<Composer>().gameObject.AddComponent<Spawner>();
		spawner.Init(level, onCompleted);
		return spawner;
	}

	[Fact]
	public void Spawner_places_statics_answers_a_kill_with_a_wave_in_the_player_room_and_completes()
	{
		var level = Arena(Enemy(), out Room arena, out Ship player);
		bool completed = false;
		var spawner = StartSpawner(level, () => completed = true);

		var statics = Enemies();
		Assert.Equal(2, statics.Count);
		Assert.Equal(2, spawner.EnemyCount);
		Assert.Equal(3, spawner.TreasureCount);
		Assert.All(statics, e => Assert.Contains(e.transform.position, arena.spawnPoints));
		Step(0.1f, level);

		// A kill worth 2 at intensity 0 gives a budget of 1: one enemy teleports into the player's room.
		Hit(statics[0], player, 1000);
		Step(3f, level);
		Assert.Equal(0f, spawner.SpawnBudget);
		var wave = Assert.Single(Enemies(), e => e != statics[1]);
		Assert.Same(arena, wave.Room);

		// With every enemy and container gone and the budget spent, the level is cleared.
		for (int i = 0; i < 10 && !completed; i++)
		{
			foreach (var ship in Object.FindObjectsOfType<Ship>())
				if (ship.Team == Composer.EnemyTeam && ship.State == Ship.StateTypes.Alive) Hit(ship, player, 1000);
			Step(3f, level);
		}
		Assert.True(completed);
		Assert.False(spawner.enabled);
		NoExceptions(log);
	}

	// Ships in the room take from its spawn power (8 here) by size: two big statics (radius 2,
	// 2^2.75 = 6.7 each) leave no room for a wave, however much budget a kill gives (every ship
	// used to cost a flat 0.75).
	[Fact]
	public void Spawner_wave_waits_while_the_ships_in_the_room_use_up_its_power()
	{
		var level = Arena(Enemy(radius: 2f), out Room arena, out Ship player);
		var spawner = StartSpawner(level, () => { });
		Step(0.1f, level);
		var statics = Enemies();
		Assert.Equal(2, statics.Count);

		Hit(statics[0], player, 1000);
		Step(3f, level);
		Assert.Equal(1f, spawner.SpawnBudget);
		Assert.Equal(1, spawner.EnemyCount);
		Assert.Equal(new[] { statics[1] }, Enemies());
	}

	// A level without treasure is cleared once its enemies are gone too (its progress counts
	// the treasure share as none left, where 0 / 0 used to make the budget NaN for good). So is a
	// level whose treasure room has no point for its containers or its key: they are left out
	// (the spawner used to stop at them and never start).
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Spawner_completes_a_level_without_treasure(bool treasureRoomWithoutPoints)
	{
		var level = Arena(Enemy(), out Room arena, out Ship player, points: treasureRoomWithoutPoints ? 0 : 16);
		arena.layout.treasure = treasureRoomWithoutPoints;
		if (treasureRoomWithoutPoints) arena.layout.doorKeys.Add(0);
		bool completed = false;
		var spawner = StartSpawner(level, () => completed = true);
		for (int i = 0; i < 5 && !completed; i++)
		{
			foreach (var ship in Enemies()) Hit(ship, player, 1000);
			Step(3f, level);
		}
		Assert.True(completed, "budget " + spawner.SpawnBudget);
	}

	// An AI's gun of the class (as the run's pickup library holds it).
	static WeaponData AiGun(WeaponClass weaponClass)
	{
		var wd = Content.Gun();
		wd.weaponClass = weaponClass;
		wd.aiDamage = Content.Value(5f);
		wd.aiSpeed = Content.Value(15f);
		return wd;
	}

	// The player passes through a room (its triggers: enter the next, leave the last).
	static void Fly(Ship ship, Room to)
	{
		var from = ship.Room;
		Enter(ship, to);
		typeof(Ship).GetMethod("OnTriggerExit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(ship, new object[] { from.Collider });
	}

	// When the last elite is gone the boss comes to the player's room, armed from the run's
	// pickups; when it has lost a fifth of its hull it calls an escort wave into its room; when
	// it is gone the level's rival comes, flown by the rival's pilot.
	[Fact]
	public void Spawner_sends_the_boss_after_the_elites_and_the_rival_after_the_boss()
	{
		var level = Arena(Enemy(), out Room arena, out Ship player, points: 40, density: 0.05f);
		level.eliteCount = 1;
		var bossType = Enemy();
		bossType.level = 3;
		level.bosses.Add(bossType);
		var library = ScriptableObject.CreateInstance<PickupLibrary>();
		Get<List<WeaponData>>(library, "weapons").AddRange(new[] { AiGun(WeaponClass.Primary), AiGun(WeaponClass.Secondary) });
		level.pickupPool = new PickupPool(library);
		var rival = Content.PilotType("Rex", AiGun(WeaponClass.Primary), AiGun(WeaponClass.Secondary));
		rival.aiData = Brain(AIProfiles.Hunter);
		level.rivals.Add(rival);
		var ships = ScriptableObject.CreateInstance<ShipPool>();
		Get<List<ShipData>>(ships, "ships").Add(Enemy());
		level.shipPool = ShipPool.Create(ships);
		foreach (var room in level.rooms) if (room != arena) { Fly(player, room); Fly(player, arena); }
		var spawner = StartSpawner(level, () => { });
		Step(0.1f, level);

		var elite = Assert.Single(Enemies(), e => e.ShipClass == ShipClasses.Elite);
		Hit(elite, player, 10000);
		Step(8f, level);
		var boss = Assert.Single(Enemies(), e => e.ShipClass == ShipClasses.Boss);
		Assert.Same(arena, boss.Room);
		Assert.Same(Get<List<WeaponData>>(library, "weapons")[0], boss.Primary.WeaponData);

		var before = Enemies();
		Hit(boss, player, boss.MaxHull * 0.25f);
		Step(3f, level);
		Assert.InRange(spawner.SpawnBudget, -0.999f, 0f);
		var escort = Enemies().FindAll(e => !before.Contains(e));
		Assert.NotEmpty(escort);
		Assert.All(escort, e => Assert.Same(arena, e.Room));

		Hit(boss, player, 100000);
		Step(10f, level);
		var rivalShip = Assert.Single(Enemies(), e => e.ShipClass == ShipClasses.Rival);
		Assert.Same(rival, rivalShip.Pilot.Data);
		Assert.Same(arena, rivalShip.Room);
	}

	// Two bosses and three rivals: the first boss to go queues two rivals and the second the
	// third, though one queued rival still waits its turn; all three come, and when they and the
	// rest are gone the level is cleared (the waiting rival used to be queued again, so the queue
	// never emptied).
	[Fact]
	public void Spawner_queues_each_rival_once_though_a_boss_goes_while_one_waits()
	{
		var level = Arena(Enemy(), out Room arena, out Ship player, points: 40, density: 0.05f);
		arena.layout.treasure = false;
		level.eliteCount = 1;
		level.bosses.AddRange(new[] { Enemy(), Enemy() });
		var library = ScriptableObject.CreateInstance<PickupLibrary>();
		Get<List<WeaponData>>(library, "weapons").AddRange(new[] { AiGun(WeaponClass.Primary), AiGun(WeaponClass.Secondary) });
		level.pickupPool = new PickupPool(library);
		foreach (var name in new[] { "Rex", "Vex", "Hex" })
		{
			var rival = Content.PilotType(name, AiGun(WeaponClass.Primary), AiGun(WeaponClass.Secondary));
			rival.aiData = Brain(AIProfiles.Hunter);
			level.rivals.Add(rival);
		}
		var ships = ScriptableObject.CreateInstance<ShipPool>();
		Get<List<ShipData>>(ships, "ships").AddRange(new[] { Enemy(), Enemy(), Enemy() });
		level.shipPool = ShipPool.Create(ships);
		bool completed = false;
		StartSpawner(level, () => completed = true);
		Step(0.1f, level);

		Hit(Assert.Single(Enemies(), e => e.ShipClass == ShipClasses.Elite), player, 10000);
		Step(10f, level);
		var bosses = Enemies().FindAll(e => e.ShipClass == ShipClasses.Boss);
		Assert.Equal(2, bosses.Count);
		foreach (var boss in bosses) Hit(boss, player, 100000);
		Step(15f, level);
		Assert.Equal(3, Enemies().FindAll(e => e.ShipClass == ShipClasses.Rival).Count);

		for (int i = 0; i < 10 && !completed; i++)
		{
			foreach (var ship in Enemies()) Hit(ship, player, 100000);
			Step(3f, level);
		}
		Assert.True(completed);
	}

	// A room's objectives go to the floor point farthest by path from its exits: a key lies at the
	// point walled into a pocket that opens away from the exit (the long way round), though the
	// other point is farther as the crow flies; without the walls it lies at that other point.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Spawner_puts_a_key_at_the_point_farthest_by_path_from_the_exit(bool walled)
	{
		var level = MakeLevel(Enemy());
		var start = MakeRoom(0, Vector3.zero, 0, 0, 0);
		var arena = MakeRoom(1, new Vector3(20, 0, 0), 0, 0, 0);
		var pocket = new Vector3(14.5f, 0, 0.5f);
		var open = new Vector3(20.5f, 0, 7.5f);
		arena.spawnPoints.AddRange(new[] { pocket, open });
		arena.portals.Add(new GameObject("Exit").AddComponent<RPortal>());
		arena.portals[0].transform.position = new Vector3(12.5f, 0, 0.5f);
		Connect(start, arena);
		level.rooms.AddRange(new[] { start, arena });
		if (walled)
		{
			PathingHelper.ModifyPathing(new Vector3(13.5f, 0, 0), new Vector3(1, 2, 6), true);
			PathingHelper.ModifyPathing(new Vector3(19.5f, 0, 2.5f), new Vector3(13, 2, 1), true);
			PathingHelper.ModifyPathing(new Vector3(19.5f, 0, -2.5f), new Vector3(13, 2, 1), true);
		}
		// The locked door the key opens, and the key.
		var doorObject = new GameObject("Door");
		doorObject.SetActive(false);
		var door = doorObject.AddComponent<Door>();
		var panel = new GameObject("Panel");
		panel.AddComponent<MeshRenderer>();
		panel.transform.SetParent(doorObject.transform, false);
		Set(door, "door", panel);
		doorObject.SetActive(true);
		level.doorGroups.Add(new List<Door> { door });
		arena.layout.doorKeys.Add(0);
		Loot.Instance.keyDoorPrefab = ScriptableObject.CreateInstance<KeyData>();
		Loot.Instance.keyDoorPrefab.model = Content.Mesh();

		StartSpawner(level, () => { });

		var key = Assert.Single(Object.FindObjectsOfType<Pickup>());
		Assert.Equal(walled ? pocket : open, key.transform.position);
		Assert.Equal(0, key.Trigger.doorID);
		Assert.True(door.Padlock.IsLocked);
	}

	// An AI that dodges primary fire does so with a chance of its DodgeSkill: its hull share,
	// lowered as the target comes inside its minimum range. Shot at from 20 units with a minimum
	// range of 10 it dodges every shot; from 2 units with a minimum range of 1000 (skill 0.002)
	// it dodges none of ten (the skill used to divide by AIShip's unused minRange field, 0, so
	// nearness never lowered it).
	[Theory]
	[InlineData(20f, 10f, true)]
	[InlineData(2f, 1000f, false)]
	public void AI_dodges_shots_less_the_closer_the_shooter(float distance, float minRange, bool dodges)
	{
		MakeLevel();
		var room = MakeRoom(1, Vector3.zero, 0, 0, 0);
		room.Collider.size = new Vector3(60, 4, 60);
		var player = Player(room);
		var at = new Vector3(0.5f, 0, distance); // a little to the side, so there is a side to dodge to
		player.transform.SetPositionAndRotation(at, Quaternion.LookRotation(-at));
		var dodger = Enemy();
		dodger.movement = Content.Movement(0f, 0f);
		dodger.aiData.flags.dodgePrimary = true;
		dodger.aiData.minRange = Content.Value(minRange);
		var ai = Spawn(dodger, Vector3.zero, Vector3.forward, Composer.EnemyTeam, room).AI;
		Host.Run(0.5f);
		Assert.Equal(player.ID, ai.TargetData.id);

		int dodged = 0;
		for (int i = 0; i < 10; i++)
		{
			Set(ai, "dodgeCooldownTimer", 0f);
			Set(ai, "dodgeTimer", 0f);
			player.Primary.Fire();
			Host.Run(0.25f);
			if (Get<float>(ai, "dodgeTimer") > 0f || Get<float>(ai, "dodgeCooldownTimer") > 0f) dodged++;
		}
		Assert.Equal(dodges ? 10 : 0, dodged);
	}

	// An AI that knows weapons burns toward a target far off only when the target lies within
	// its burn angle (30 degrees, scaled by how far off the target is against its maximum range):
	// straight ahead it burns, 150 degrees off (it sees all round but cannot turn) it never does
	// (the angle used to be scaled by 30 more, past any angle there is).
	[Theory]
	[InlineData(0f, true)]
	[InlineData(150f, false)]
	public void AI_afterburns_only_toward_a_target_within_its_burn_angle(float angle, bool burns)
	{
		MakeLevel();
		var room = MakeRoom(1, Vector3.zero, 0, 0, 0);
		room.Collider.size = new Vector3(100, 4, 100);
		var player = Player(room);
		player.transform.position = Quaternion.Euler(0, angle, 0) * Vector3.forward * 30f;
		var burner = Enemy();
		burner.movement = Content.Movement(0f, 0f);
		burner.drive = ScriptableObject.CreateInstance<DriveData>();
		burner.drive.DriveType = DriveTypes.Boost;
		burner.aiData.fov = Content.Value(360f);
		burner.aiData.flags.afterburn = burner.aiData.flags.weaponKnowledge = true;
		var ship = Spawn(burner, Vector3.zero, Vector3.forward, Composer.EnemyTeam, room);

		bool burned = false;
		for (int i = 0; i < 300 && !burned; i++)
		{
			Host.Frame();
			burned = ship.IsAfterburning;
		}
		Assert.Equal(player.ID, ship.AI.TargetData.id);
		Assert.Equal(burns, burned);
	}

	static Ship Spawn(ShipData sd, Vector3 pos, Vector3 forward, short team, Room room)
	{
		var ship = Ship.Create(sd, pos, Quaternion.LookRotation(forward), team);
		Enter(ship, room);
		return ship;
	}

	// The AI takes the nearest enemy it sees in its room: not a nearer one out of its field of
	// view, not a structure, not a teammate; it fights it (Dogfight, for a Mook), and when that
	// one is dead it turns to the nearest left.
	[Fact]
	public void AI_targets_the_nearest_enemy_it_sees_and_then_the_next()
	{
		MakeLevel();
		var room = MakeRoom(1, Vector3.zero, 0, 0, 0);
		var behind = Player(room);
		behind.transform.position = new Vector3(0, 0, -4);
		var ai = Spawn(Enemy(), Vector3.zero, Vector3.forward, Composer.EnemyTeam, room);
		Spawn(Enemy(), new Vector3(0, 0, 2), Vector3.forward, Composer.EnemyTeam, room);
		Spawn(Content.Ship(ShipClasses.Structure), new Vector3(1, 0, 3), Vector3.forward, Composer.PlayerTeam, room);
		var ahead = Spawn(Content.Ship(ShipClasses.Common), new Vector3(0, 0, 10), Vector3.forward, Composer.PlayerTeam, room);

		Host.Run(0.5f);
		Assert.Equal(ahead.ID, ai.AI.TargetData.id);
		Assert.True(ai.AI.TargetData.IsVisible);
		Assert.Equal(AIModes.Dogfight, ai.AI.AIMode);

		Hit(ahead, behind, 1000);
		Host.Run(3f);
		Assert.Equal(behind.ID, ai.AI.TargetData.id);
		NoExceptions(log);
	}

	// A ship that sees the target uploads what it saw to its room's AINetwork; a reader too far
	// off to see or hear it takes the target's position from there (in a room no player has
	// found yet, where no satellite link shows it).
	[Fact]
	public void AI_network_tells_a_reader_where_the_target_is()
	{
		MakeLevel();
		var room = MakeRoom(1, new Vector3(50, 0, 0), 0, 0, 0);
		room.Collider.size = new Vector3(200, 4, 200);
		var target = Spawn(Content.Ship(ShipClasses.Common), new Vector3(100, 0, 0), Vector3.forward, Composer.PlayerTeam, room);
		var spotter = Enemy();
		spotter.aiData.flags.readNetwork = spotter.aiData.flags.updateNetwork = true;
		Spawn(spotter, new Vector3(100, 0, -10), Vector3.forward, Composer.EnemyTeam, room);
		var listener = Enemy();
		listener.aiData.flags.readNetwork = true;
		var reader = Spawn(listener, Vector3.zero, Vector3.left, Composer.EnemyTeam, room);

		Host.Run(2f);
		Assert.Equal(target.ID, reader.AI.TargetData.id);
		Assert.False(reader.AI.TargetData.IsVisible);
		Assert.True(Vector3.Distance(target.transform.position, reader.AI.TargetData.LastPosition) < 0.1f, "at " + reader.AI.TargetData.LastPosition);
	}

	// In a room a player has found, a satellite link shows the AI its unseen target every 2 to 6
	// seconds (12 / searchTime 3, give or take half; it used to take twelve times as long).
	[Fact]
	public void AI_satellite_link_shows_an_unseen_target_every_few_seconds()
	{
		MakeLevel();
		var room = MakeRoom(1, new Vector3(50, 0, 0), 0, 0, 0);
		room.Collider.size = new Vector3(200, 4, 200);
		var target = Player(room);
		var ai = Spawn(Enemy(), Vector3.zero, Vector3.left, Composer.EnemyTeam, room);

		Host.Run(1f);
		Assert.Equal(target.ID, ai.AI.TargetData.id);
		target.transform.position = new Vector3(100, 0, 20);
		Host.Run(6f);
		Assert.False(ai.AI.TargetData.IsVisible);
		Assert.True(Vector3.Distance(target.transform.position, ai.AI.TargetData.LastPosition) < 0.1f, "at " + ai.AI.TargetData.LastPosition);
	}

	// From the second level on, each option draws its bosses from the pool's wildcards that are
	// flagged as bosses; a pool without one gives levels without bosses (the draw used to spin
	// forever).
	[Fact]
	public void Level_options_draw_bosses_only_from_boss_wildcards()
	{
		var gm = Content.Run();
		Content.Scene1();
		var types = Get<List<ShipData>>(Get<EnemyLibrary>(gm, "enemyLibrary"), "enemies");
		foreach (var type in types) type.spawnParams.boss = false;
		var session = new Session(9, Session.Modes.Global, gm.GetGameData, gm.Players);
		Set(session, "<LevelCount>k__BackingField", 1);
		List<Level> options = null;
		Assert.True(System.Threading.Tasks.Task.Run(() => options = session.GetLevelOptions()).Wait(20000));
		Assert.All(options, level => Assert.Empty(level.bosses));
	}

	static List<Ship> Enemies()
	{
		var list = new List<Ship>();
		foreach (var s in Object.FindObjectsOfType<Ship>())
			if (s.Team == Composer.EnemyTeam && s.ShipClass != ShipClasses.Structure && s.State == Ship.StateTypes.Alive) list.Add(s);
		return list;
	}

	static void NoExceptions(List<string> log)
	{
		var error = log.Find(l => l.StartsWith("Exception"));
		Assert.True(error == null, error);
	}

	// Runs frames as the physics engine goes with them: before each frame a ship outside its room
	// (just spawned or teleported in) gets the trigger of the room it is in.
	static void Step(float seconds, Level level)
	{
		for (float t = 0; t < seconds; t += 1f / 60f)
		{
			foreach (var ship in Object.FindObjectsOfType<Ship>())
				foreach (var room in level.rooms)
				{
					Bounds b = room.Collider.bounds;
					Vector3 p = ship.transform.position;
					if (ship.Room != room && p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z)
						Enter(ship, room);
				}
			Host.Frame();
		}
	}
}
