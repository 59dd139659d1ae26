using UnityEngine;

/// <summary>
/// The least game content the tests need, built in code (the game's assets are not here).
/// </summary>
public static class Content
{
	// A level's SharedAssets, PooledAssets and Colors (the effect prefabs and colours): each
	// prefab field holds a blank prefab with that component (see Fill), each material a blank one.
	public static SharedAssets Assets()
	{
		if (Object.FindObjectOfType<SharedAssets>()) return SharedAssets.Instance;
		var go = new GameObject("SharedAssets");
		go.SetActive(false);
		var assets = go.AddComponent<SharedAssets>();
		Fill(assets.fx);
		if (!Object.FindObjectOfType<PooledAssets>())
			Fill(go.AddComponent<PooledAssets>());
		if (!Object.FindObjectOfType<Colors>())
			Fill(go.AddComponent<Colors>());
		// A shield bubble shows a hit on one of its ripple effects.
		var ripples = assets.fx.shieldBubble.GetComponent<ShieldEffectManager>();
		ripples.maxShieldEffects = 1;
		ripples.shieldEffectPrefab = Active<ShieldEffectHandler>("Shield Effect");
		ripples.shieldEffectPrefab.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Blank"));
		// Debris picks a mesh from its lists.
		foreach (string list in new[] { "models", "ice" })
			((System.Collections.Generic.List<MeshData>)typeof(Debris).GetField(list, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(assets.fx.debris)).Add(Mesh());
		go.SetActive(true);
		return assets;
	}

	// Fills each empty field (public or serialized private) of a holder: a prefab field with a
	// blank prefab of its type (when prefabs) or else, for an engine part (light, particles, text),
	// a child holding it; a material with a blank one; an asset with a blank asset.
	static void Fill(object holder, bool prefabs = true, int depth = 0)
	{
		foreach (var field in holder.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
		{
			if (field.GetValue(holder) != null && !field.GetValue(holder).Equals(null))
				continue;
			if (typeof(Component).IsAssignableFrom(field.FieldType) && prefabs)
				field.SetValue(holder, Prefab(field.FieldType, field.Name));
			else if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType.Assembly != typeof(Ship).Assembly && !field.FieldType.IsAbstract && holder is Component parent)
				field.SetValue(holder, Child(parent, field.FieldType, field.Name));
			else if (field.FieldType == typeof(Material))
				field.SetValue(holder, new Material(Shader.Find("Blank")));
			else if (typeof(ScriptableObject).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && depth < 2)
				Fill(field.SetValueOf(holder, ScriptableObject.CreateInstance(field.FieldType)), false, depth + 1);
		}
	}

	static object SetValueOf(this System.Reflection.FieldInfo field, object holder, object value)
	{
		field.SetValue(holder, value);
		return value;
	}

	// The components beside it that a prefab's own code reads (GetComponent in Awake or Init).
	static readonly System.Collections.Generic.Dictionary<System.Type, System.Type[]> parts = new System.Collections.Generic.Dictionary<System.Type, System.Type[]>
	{
		{ typeof(LightFX), new[] { typeof(Light), typeof(AlloyAreaLight) } },
		{ typeof(GravityWell), new[] { typeof(Light), typeof(AlloyAreaLight) } },
		{ typeof(Portal), new[] { typeof(Light) } },
		{ typeof(ParticleFX), new[] { typeof(ParticleSystem) } },
		{ typeof(Blast), new[] { typeof(MeshRenderer), typeof(MeshFilter) } },
		{ typeof(FXJump), new[] { typeof(MeshRenderer) } },
		{ typeof(FXOverload), new[] { typeof(ParticleSystem) } },
		{ typeof(ShieldBubble), new[] { typeof(MeshRenderer), typeof(ShieldEffectManager) } },
		{ typeof(FXWeaponTrail), new[] { typeof(ParticleSystem) } },
		{ typeof(FXRipple), new[] { typeof(MeshRenderer) } },
		{ typeof(Barricade), new[] { typeof(MeshRenderer) } },
		{ typeof(FXDecal), new[] { typeof(LlockhamIndustries.Decals.ProjectionRenderer) } },
	};

	// A prefab's part (a particle system, a light, a transform...) on a child object.
	static Component Child(Component parent, System.Type type, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return type == typeof(Transform) ? go.transform : go.AddComponent(type);
	}

	// A prefab: an inactive object (so nothing runs until it is spawned) with the component.
	public static Component Prefab(System.Type type, string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		if (parts.TryGetValue(type, out var extra))
			foreach (var part in extra)
				if (go.AddComponent(part) is Renderer renderer)
					renderer.sharedMaterial = new Material(Shader.Find("Blank"));
		if (type == typeof(Transform)) return go.transform;
		Component c = go.AddComponent(type);
		Fill(c, false);
		return c;
	}

	// A blank mesh with a blank material.
	public static MeshData Mesh()
	{
		return new MeshData { mesh = new UnityEngine.Mesh(), material = new Material(Shader.Find("Blank")) };
	}

	public static FloatValue Value(float value)
	{
		var v = ScriptableObject.CreateInstance<FloatValue>();
		v.value = value;
		return v;
	}

	// Speeds with decelerations that are fractions lost per frame (MathHelper.Decelerate).
	public static MovementPreset Movement(float moveSpeed, float turnSpeed)
	{
		var m = ScriptableObject.CreateInstance<MovementPreset>();
		m.moveSpeed = moveSpeed;
		m.moveDecel = 0.1f;
		m.turnSpeed = turnSpeed;
		m.turnAccel = 1f;
		m.turnDecel = 0.2f;
		return m;
	}

	// A ship type: a model of radius 1 with one hardpoint in each set (primary, secondary, sync
	// fire) at its nose, hull 100, energy 100, a boost drive, and the given class and weapons.
	public static ShipData Ship(ShipClasses shipClass, WeaponData primary = null, WeaponData secondary = null)
	{
		var sd = ScriptableObject.CreateInstance<ShipData>();
		sd.name = sd.tag = shipClass + " ship";
		sd.shipClass = shipClass;
		sd.movement = Movement(10f, 360f);
		sd.hull = Value(100f);
		sd.energy = Value(100f);
		sd.energyRegen = Value(10f);
		sd.shipColors = ShipColors.Create(SColor.Create(Color.white), SColor.Create(Color.cyan));
		sd.modelData = ScriptableObject.CreateInstance<ShipModel>();
		sd.modelData.collisionRadius = 1f;
		sd.modelData.meshData = Mesh();
		for (int i = 0; i < 3; i++)
		{
			var point = new GameObject("Hardpoint").transform;
			point.position = Vector3.forward;
			var group = new HardpointGroup();
			group.points.Add(point);
			sd.modelData.hardpoints.Add(group);
		}
		sd.primary = primary;
		sd.secondary = secondary;
		sd.drive = ScriptableObject.CreateInstance<DriveData>();
		return sd;
	}

	// A gun: a primary weapon firing projectiles (damage 10, 5 shots a second, speed 20, range
	// 30, matter cost 1) from a barrel.
	public static WeaponData Gun(WeaponTypes type = WeaponTypes.Projectile)
	{
		var wd = ScriptableObject.CreateInstance<WeaponData>();
		wd.name = wd.tag = type + " gun";
		wd.weaponType = type;
		wd.weaponClass = WeaponClass.Primary;
		wd.friendlyColor = SColor.Create(Color.green);
		wd.enemyColor = SColor.Create(Color.red);
		wd.damage = Value(10f);
		wd.firerate = Value(5f);
		wd.ammoCost = Value(1f);
		wd.speed = Value(20f);
		wd.range = Value(30f);
		wd.barrelData = ScriptableObject.CreateInstance<BarrelData>();
		wd.projectileData = ScriptableObject.CreateInstance<ProjectileData>();
		wd.projectileData.model = Mesh();
		wd.impactData = ScriptableObject.CreateInstance<ImpactData>();
		return wd;
	}

	// A serialized private list field of an asset, filled as the Unity serializer does.
	static void SetList(object target, string field, System.Collections.IList items)
	{
		var info = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var list = (System.Collections.IList)info.GetValue(target);
		foreach (var item in items) list.Add(item);
	}

	// Marks prefabs (not scene objects) as assets that outlive a scene load.
	public static void Keep(params Component[] prefabs)
	{
		foreach (var prefab in prefabs)
			if (prefab) Object.DontDestroyOnLoad(prefab.transform.root.gameObject);
	}

	// Keeps every prefab that a holder's fields (or lists) name.
	static void KeepFields(object holder)
	{
		foreach (var field in holder.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
		{
			object value = field.GetValue(holder);
			if (value is GameObject go) Keep(go.transform);
			else if (value is Component c) Keep(c);
			else if (value is System.Collections.IList list && !(value is System.Array))
				foreach (object item in list) if (item is Component ci) Keep(ci);
		}
	}

	// A prefab that is active itself, held under an inactive object, so that its instances wake
	// while the prefab does not.
	public static T Active<T>(string name) where T : Component
	{
		var holder = Prefab(typeof(Transform), name + " holder");
		var go = new GameObject(name);
		go.transform.SetParent(holder.transform, false);
		return go.AddComponent<T>();
	}

	// A secondary gun (the gun of Gun in the secondary slot).
	public static WeaponData Secondary()
	{
		var wd = Gun();
		wd.weaponClass = WeaponClass.Secondary;
		return wd;
	}

	// A pilot: colours, a bonus line in each bonus, the given weapons.
	public static PilotData PilotType(string tag, WeaponData primary, WeaponData secondary)
	{
		var pd = ScriptableObject.CreateInstance<PilotData>();
		pd.name = pd.tagName = tag;
		pd.shipColors = ShipColors.Create(SColor.Create(Color.white), SColor.Create(Color.cyan));
		pd.levelBonus.shipModifier.maxHullMod = 0.1f;
		pd.passiveBonus.shipModifier.maxEnergyMod = 0.1f;
		pd.perkLibrary = ScriptableObject.CreateInstance<PerkLibrary>();
		pd.primary = primary;
		pd.secondary = secondary;
		return pd;
	}

	// A level layout of `rooms` rooms in a row (each the child of the last), 8 x 8 tiles, with
	// floor islands joined along a minimum spanning tree carved as Floor.
	public static LevelLayout Layout(int rooms)
	{
		var layout = ScriptableObject.CreateInstance<LevelLayout>();
		for (int i = 0; i < rooms; i++)
			layout.rooms.Add(new RoomLayout
			{
				parent = i - 1, sizeMin = new Vector2Int(8, 8), sizeMax = new Vector2Int(8, 8),
				portalWidthMin = 0.3f, portalWidthMax = 0.3f, floorDensity = 0.1f, floorSize = 3,
				maskType = MaskTypes.None, spanType = Delaunay.KruskalType.MINIMUM, spanTag = SpanTags.Floor,
			});
		return layout;
	}

	// A location of the difficulty, named (and tagged) `name`.
	public static Location Place(string name, int difficulty, LevelLayout layout)
	{
		var location = ScriptableObject.CreateInstance<Location>();
		location.name = location.tag = name;
		location.difficulty = difficulty;
		location.layout = layout;
		location.introSound = "Intro";
		return location;
	}

	// A location pool whose entries (weight 1) are the given locations.
	public static LocationPool Places(params Location[] locations)
	{
		var pool = ScriptableObject.CreateInstance<LocationPool>();
		var entry = typeof(LocationPool).GetNestedType("Entry", System.Reflection.BindingFlags.NonPublic);
		var entries = new System.Collections.ArrayList();
		foreach (var location in locations)
		{
			object e = System.Activator.CreateInstance(entry);
			entry.GetField("item").SetValue(e, location);
			entry.GetField("weight").SetValue(e, 1f);
			entries.Add(e);
		}
		SetList(pool, "entries", entries);
		return pool;
	}

	// An environment set: an atmosphere, a room environment with four paints, a soundscape.
	public static EnvironmentSet Setting(string name)
	{
		var env = (EnvironmentSet)Prefab(typeof(EnvironmentSet), name);
		env.roomEnv = env.gameObject.AddComponent<RoomEnvironment>();
		env.roomEnv.materialColors.AddRange(new[] { Color.gray, Color.red, Color.green, Color.blue });
		env.atmosphere = new Atmosphere { fogColor = Color.gray, skyboxColorTop = Color.blue };
		env.sky = new Material(Shader.Find("Blank"));
		env.soundscape = (Soundscape)Prefab(typeof(Soundscape), "Soundscape");
		Keep(env, env.soundscape);
		return env;
	}

	public static EnvironmentPool Settings(params EnvironmentSet[] sets)
	{
		var pool = ScriptableObject.CreateInstance<EnvironmentPool>();
		SetList(pool, "environments", sets);
		return pool;
	}

	// A run's content in scene 0's GameManager (two pilots, two ships, four common and four elite
	// locations of two rooms (a level's choice takes three), three environments, an enemy type,
	// two boss types and three treasure types, a song in each music pool), the content's text
	// tables, player 1's keyboard map, and the scenes' builder: scene 0 as the start makes it,
	// scene 1 as Scene1 does.
	public static GameManager Run()
	{
		// The content's own text tables (names of pilots, ships and locations) beside the game's.
		var strings = (StringPool)Prefab(typeof(StringPool), "StringPool");
		var texts = new System.Collections.Generic.Dictionary<string, string>
		{
			{ "Actors", "Ava=Ava\nBo=Bo\nPlayer ship=Dart\n" },
			{ "Level", "Dock=Dry Dock\nYard=Ship Yard\nVault=Bank Vault\nBay=Cargo Bay\nCore=Reactor Core\nSpire=Signal Spire\nGate=Star Gate\nPit=Tar Pit\n" },
		};
		foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Text"), "*.txt"))
		{
			string name = System.IO.Path.GetFileNameWithoutExtension(file);
			texts[name] = System.IO.File.ReadAllText(file) + "\n" + (texts.TryGetValue(name, out string own) ? own : "");
		}
		var tables = new System.Collections.Generic.List<TextAsset>();
		foreach (var table in texts)
			tables.Add(new TextAsset(table.Value) { name = table.Key });
		Scene0.Set(strings, "textAssets", tables);
		strings.gameObject.SetActive(true);
		Scene0.Build();
		DressedAssets();
		var gm = Object.FindObjectOfType<GameManager>();
		var resources = Object.FindObjectOfType<UIResources>();
		Scene0.Set(resources, "meshViewer", Active<MeshViewer>("Mesh Viewer"));

		var pilots = ScriptableObject.CreateInstance<PilotPool>();
		SetList(pilots, "pilots", new[] { PilotType("Ava", Gun(), Secondary()), PilotType("Bo", Gun(), Secondary()) });
		var ships = ScriptableObject.CreateInstance<ShipPool>();
		SetList(ships, "ships", new[] { Ship(ShipClasses.Player), Ship(ShipClasses.Player) });
		var enemies = ScriptableObject.CreateInstance<EnemyLibrary>();
		// An enemy type and two boss types (one for common levels, one for the final level).
		var types = new[] { Ship(ShipClasses.Common), Ship(ShipClasses.Common), Ship(ShipClasses.Common) };
		foreach (var type in types)
			type.aiData = ScriptableObject.CreateInstance<AIData>();
		types[0].level = types[1].level = 1;
		types[2].level = 6;
		types[1].spawnParams.boss = types[2].spawnParams.boss = true;
		SetList(enemies, "enemies", types);
		var treasure = new[] { Ship(ShipClasses.Common), Ship(ShipClasses.Common), Ship(ShipClasses.Common) };
		SetList(enemies, "treasure", treasure);
		var layout = Layout(2);
		Scene0.Set(gm, "pilotPool", pilots);
		Scene0.Set(gm, "shipPool", ships);
		Scene0.Set(gm, "enemyLibrary", enemies);
		Scene0.Set(gm, "pickupLibrary", ScriptableObject.CreateInstance<PickupLibrary>());
		Scene0.Set(gm, "commonLevels", Places(Place("Dock", 1, layout), Place("Yard", 1, layout), Place("Vault", 2, layout), Place("Bay", 2, layout)));
		Scene0.Set(gm, "eliteLevels", Places(Place("Core", 2, layout), Place("Spire", 2, layout), Place("Gate", 3, layout), Place("Pit", 3, layout)));
		Scene0.Set(gm, "environmentPool", Settings(Setting("Dusk"), Setting("Night"), Setting("Dawn")));
		foreach (string pool in new[] { "commonMusic", "eliteMusic", "ambientMusic" })
		{
			var music = ScriptableObject.CreateInstance<MusicPool>();
			SetList(music, "tracks", new[] { new AudioClip { name = pool + " song" } });
			Scene0.Set(gm, pool, music);
		}

		gm.canvasPrefab = Active<Canvas>("Canvas");
		gm.canvasPrefab.gameObject.AddComponent<RectTransform>();
		gm.playerPrefabs.eventSystem = Active<UnityEngine.EventSystems.EventSystem>("EventSystem").gameObject;
		gm.playerPrefabs.input = Active<ShipControls>("Input").gameObject;
		gm.playerPrefabs.shipCamera = Active<ShipCamera>("Ship Camera");
		var main = gm.playerPrefabs.shipCamera.gameObject;
		var shakeRoot = new GameObject("Shake Root").transform;
		shakeRoot.SetParent(main.transform, false);
		Scene0.Set(gm.playerPrefabs.shipCamera, "shakeRoot", shakeRoot);
		main.tag = "MainCamera";
		main.AddComponent<Camera>();
		main.AddComponent<AmplifyColorBase>();
		main.AddComponent<UnityStandardAssets.CinematicEffects.LensAberrations>();
		main.AddComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>();
		main.AddComponent<AmplifyOcclusionEffect>();
		main.AddComponent<UnityStandardAssets.ImageEffects.GlobalFog>();
		gm.playerPrefabs.uiCamera = Active<Camera>("UI Camera");
		gm.playerPrefabs.uiCamera.targetTexture = new RenderTexture { width = 16, height = 16 };
		gm.playerPrefabs.uiGlowCamera = Active<Camera>("Glow Camera");

		// Assets outlive scene loads: the prefabs here and the ship types' hardpoints are kept.
		KeepFields(SharedAssets.Instance.fx);
		KeepFields(PooledAssets.Instance);
		KeepFields(gm.playerPrefabs);
		Keep(UIResources.MeshViewer.transform.parent, gm.canvasPrefab);
		foreach (var sd in System.Linq.Enumerable.Concat(System.Linq.Enumerable.Concat(ships.GetShips(), types), treasure))
			foreach (var group in sd.modelData.hardpoints)
				Keep(group.points.ToArray());
		// Player 1's keyboard map (Rewired's input content): the jump key, which the HUD names.
		var keys = new Rewired.ControllerMap(Rewired.ControllerType.Keyboard, 0, 0);
		keys.elementMaps.Add(new Rewired.ActionElementMap(InputMaps.Jump, "Space"));
		Rewired.ReInput.players.GetPlayer(0).controllers.maps.all.Add(keys);
		Host.sceneBuilder = index => { if (index == 0) Scene0.Build(); else Scene1(); };
		return gm;
	}

	// A scenery prefab of the type (1 x 1, level 0) with a unit mesh and one child, as the decals read.
	public static Scenery Piece(SceneryTypes type)
	{
		var piece = (Scenery)Prefab(typeof(Scenery), type + " piece");
		piece.type = type;
		piece.size = new Vector2Int(1, 1);
		piece.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Blank"));
		piece.gameObject.AddComponent<MeshFilter>().sharedMesh = new UnityEngine.Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
		new GameObject("Glow").transform.SetParent(piece.transform, false);
		return piece;
	}

	// A pool of one piece. The floor decal pool's piece is a live object, since the generator
	// reads its renderer through GetComponentInChildren, which finds nothing on an inactive prefab.
	static SceneryPool Pool(SceneryTypes type, bool live = false)
	{
		var pool = ScriptableObject.CreateInstance<SceneryPool>();
		var entry = typeof(SceneryPool).GetNestedType("Entry", System.Reflection.BindingFlags.NonPublic);
		object e = System.Activator.CreateInstance(entry);
		Scenery piece = Piece(type);
		piece.gameObject.SetActive(live);
		entry.GetField("prefab").SetValue(e, piece);
		entry.GetField("weight").SetValue(e, 1f);
		SetList(pool, "entries", new[] { e });
		return pool;
	}

	// Scene 1's own objects, which Unity's scene 1 held: UIResources and Colors, the level
	// generator with its scenery pools, the lights and the environment generator.
	// Stands for the live floor decal piece being an asset, which Unity's FindObjectsOfType never
	// returns: a level's clearing destroys every Scenery in the scene, so a fresh piece takes the
	// destroyed one's place in its pool.
	public class Restock : MonoBehaviour
	{
		public SceneryPool pool;

		void LateUpdate()
		{
			object entry = Get(pool, "entries")[0];
			var prefab = entry.GetType().GetField("prefab");
			if (!(Scenery)prefab.GetValue(entry))
				prefab.SetValue(entry, Piece(SceneryTypes.Floor).Activated());
		}
	}

	static System.Collections.IList Get(object target, string field)
	{
		return (System.Collections.IList)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
	}

	static Scenery Activated(this Scenery piece)
	{
		piece.gameObject.SetActive(true);
		return piece;
	}

	public static void Scene1()
	{
		Assets();
		// Each scene held its own UIResources, with the art scene 0's holds (blank placeholders).
		var ui = (UIResources)Prefab(typeof(UIResources), "UIResources");
		foreach (var field in typeof(UIResources).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
			if (field.GetValue(ui) == null && !typeof(Component).IsAssignableFrom(field.FieldType))
				field.SetValue(ui, typeof(ScriptableObject).IsAssignableFrom(field.FieldType) ? ScriptableObject.CreateInstance(field.FieldType) : System.Activator.CreateInstance(field.FieldType));
		ui.gameObject.SetActive(true);
		// And its colour assets.
		Palette();
		var go = new GameObject("LevelGenerator");
		go.SetActive(false);
		var gen = go.AddComponent<LevelGenerator>();
		gen.levelSize = 500;
		gen.nodeDensity = 0.5f;
		gen.roomReflectionProbePrefab = (ReflectionProbe)Prefab(typeof(ReflectionProbe), "Room Probe");
		gen.envReflectionProbePrefab = (ReflectionProbe)Prefab(typeof(ReflectionProbe), "Env Probe");
		gen.wallPool = Pool(SceneryTypes.Wall);
		gen.floorPool = Pool(SceneryTypes.Floor);
		gen.pillarPool = Pool(SceneryTypes.Pillar);
		gen.holePool = Pool(SceneryTypes.Hole);
		gen.floorDecalPool = Pool(SceneryTypes.Floor, true);
		go.AddComponent<Restock>().pool = gen.floorDecalPool;
		gen.floorLightPool = Pool(SceneryTypes.Floor);
		gen.wallLightDecalPool = Pool(SceneryTypes.Wall);
		gen.doorPool = Pool(SceneryTypes.Wall);
		gen.mapData = ScriptableObject.CreateInstance<MapData>();
		Scene0.Set(gen, "backdropMaterial", new Material(Shader.Find("Blank")));
		go.SetActive(true);

		// The scene's lights, and the environment generator with its wind and reverb zones.
		new GameObject("Directional Light").AddComponent<Light>();
		new GameObject("Secondary Light").AddComponent<Light>();
		var env = new GameObject("EnvironmentGenerator");
		env.SetActive(false);
		env.AddComponent<WindZone>();
		var environment = env.AddComponent<EnvironmentGenerator>();
		environment.wallReverb = env.AddComponent<AudioReverbZone>();
		environment.enviroReverb = env.AddComponent<AudioReverbZone>();
		environment.roomWallReverb = env.AddComponent<AudioReverbZone>();
		environment.roomReverb = env.AddComponent<AudioReverbZone>();
		env.SetActive(true);
	}

	// The scene's colour assets (scene 0's Colors, or a new one): every colour grey, every ship
	// colour set grey, four objective colours.
	public static Colors Palette()
	{
		var colors = Colors.Instance;
		foreach (var field in typeof(Colors).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
			if (field.FieldType == typeof(SColor)) field.SetValue(colors, SColor.Create(Color.gray));
			else if (field.FieldType == typeof(ShipColors)) field.SetValue(colors, ShipColors.Create(SColor.Create(Color.gray), SColor.Create(Color.gray)));
		Scene0.Set(colors, "objective", new System.Collections.Generic.List<SColor> { SColor.Create(Color.red), SColor.Create(Color.green), SColor.Create(Color.blue), SColor.Create(Color.yellow) });
		return colors;
	}

	// A prefab's parts: each empty field holding an engine part (a text, image, particle system,
	// light, renderer) gets a child holding one, which an Awake's GetComponentInChildren finds too.
	public static void Dress(Component prefab)
	{
		foreach (var field in prefab.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && field.FieldType.Assembly != prefab.GetType().Assembly
				&& field.FieldType != typeof(Transform) && (field.GetValue(prefab) as Object) == null)
			{
				var part = new GameObject(field.Name);
				part.transform.SetParent(prefab.transform, false);
				field.SetValue(prefab, part.AddComponent(field.FieldType));
			}
	}

	// Scene 1's Composer, woken but not running its level checks (Start, which begins the next
	// level, waits for it to be enabled).
	public static Composer IdleComposer()
	{
		var go = new GameObject("Composer");
		go.SetActive(false);
		var composer = go.AddComponent<Composer>();
		composer.enabled = false;
		go.SetActive(true);
		return composer;
	}

	// The assets with their effect prefabs' parts, and the teleport effect's particle systems
	// (CreateTeleport reads the sixth child; a level's start shows it).
	public static SharedAssets DressedAssets()
	{
		SharedAssets assets = Assets();
		foreach (var field in typeof(SharedFX).GetFields())
			if (field.GetValue(assets.fx) is Component prefab) Dress(prefab);
		foreach (var field in typeof(PooledAssets).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
			if (field.GetValue(PooledAssets.Instance) is Component prefab) Dress(prefab);
		for (int i = assets.fx.teleportFX.transform.childCount; i < 6; i++)
			new GameObject("Particles").AddComponent<ParticleSystem>().transform.SetParent(assets.fx.teleportFX.transform, false);
		return assets;
	}

	// Player 1 (GameManager.Start made it) flying a ship of the class with the pilot and its
	// weapons, as SetupPlayer makes it, with the effect prefabs dressed (popups, shockwaves) and
	// the canvas that the popups go to.
	public static global::Ship Flying(PilotData pd, ShipClasses shipClass = ShipClasses.Player)
	{
		DressedAssets();
		var ship = global::Ship.Create(Ship(shipClass, pd.primary ?? Gun(), pd.secondary ?? Gun()), Vector3.zero, Quaternion.identity, Composer.PlayerTeam);
		ship.AddPilot(Pilot.Create(pd, ship));
		TALSALIX.Player player = Singleton<GameManager>.Instance.Players[0];
		player.PilotData = pd;
		player.ShipID = ship.ID;
		player.canvas = Object.FindObjectOfType<Canvas>();
		player.uiCamera = new GameObject("UI Camera").AddComponent<Camera>();
		return ship;
	}

	// A run under way (Content.Run's content, with the enemy type doubling as the boss that the
	// next level options need): player 1's ship with this pilot, its trackers and credits, as
	// SetupPlayer makes them, and scene 1's Composer with a session whose level under way is of
	// the given type, as StartLevel leaves it.
	public static global::Ship LevelUnderWay(Level.Types type, PilotData pd, PickupLibrary library, int credits = 0)
	{
		GameManager gm = Run();
		Scene0.Set(gm, "pickupLibrary", library);
		var enemyLibrary = (EnemyLibrary)typeof(GameManager).GetField("enemyLibrary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(gm);
		var enemy = ((System.Collections.Generic.List<ShipData>)typeof(EnemyLibrary).GetField("enemies", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(enemyLibrary))[0];
		enemy.level = 2;
		enemy.spawnParams.boss = true;
		Host.Frame();
		TALSALIX.Player player = gm.Players[0];
		global::Ship ship = Flying(pd);
		var session = new Session(9, Session.Modes.Global, gm.GetGameData, gm.Players);
		player.trackerSession = Tracker.Create(ship.ID, player, session, false, false);
		if (credits > 0) ship.AddCredits(ship.transform, credits);

		Scene1();
		var composer = IdleComposer();
		composer.LoadSession(session);
		var level = new Level { type = type, location = Place("Core", 1, Layout(2)) };
		level.enemyPool = session.GetGameData.EnemyLibrary.GetPool(1);
		session.LevelSelected(level);
		Scene0.Set(composer, "level", level);
		return ship;
	}
}
