using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Loot and pickups: drops of destroyed ships, data sprays, pickups and the pickup
/// detector, orbitors, keys with keypads and padlocks, doors and barricades, buffs,
/// consumables, drones and drives.
/// </summary>
public class LootTests : GameTest
{
	// Nothing was logged (an exception in a frame is logged, and the frame goes on).
	void Clean()
	{
		Assert.True(log.Count == 0, log.FirstOrDefault());
	}

	static BonusData Bonus(BonusTypes type, float value)
	{
		var bd = ScriptableObject.CreateInstance<BonusData>();
		bd.name = bd.tag = type + " " + value;
		bd.bonusType = type;
		bd.bonusValue = value;
		return bd;
	}

	// Scene 0 with player 1 flying a ship, and the scene's loot objects: Loot with its data
	// prefabs, and a Composer with a level under way.
	Ship World()
	{
		Scene0.Build();
		Host.Frame();
		var pd = ScriptableObject.CreateInstance<PilotData>();
		pd.perkLibrary = ScriptableObject.CreateInstance<PerkLibrary>();
		Ship ship = Content.Flying(pd);
		Content.Palette();
		// The camera's effects that a hit on the player reaches (the ship camera's, in scene 1).
		Camera.main.gameObject.AddComponent<UnityStandardAssets.CinematicEffects.LensAberrations>();
		Camera.main.gameObject.AddComponent<DamageAberration>();
		// The glows' own particle systems (FXGeneric plays the prefab's system).
		foreach (Component glow in new Component[] { SharedAssets.Instance.fx.consumableGlow, PooledAssets.KeyGlow, PooledAssets.UpgradeGlow })
			glow.gameObject.AddComponent<ParticleSystem>();
		var loot = Loot.Instance;
		loot.dataSmallPrefab = Bonus(BonusTypes.Data, 1);
		loot.dataMediumPrefab = Bonus(BonusTypes.Data, 5);
		loot.dataLargePrefab = Bonus(BonusTypes.Data, 10);
		loot.dataSuperPrefab = Bonus(BonusTypes.Data, 50);
		Set(Content.IdleComposer(), "level", new Level());
		log.Clear();
		return ship;
	}

	static ShipData Enemy(ShipClasses shipClass, WeaponData primary = null, WeaponData secondary = null)
	{
		var sd = Content.Ship(shipClass, primary ?? Content.Gun(), secondary);
		sd.aiData = ScriptableObject.CreateInstance<AIData>();
		sd.aiData.profile = AIProfiles.Mook;
		sd.level = 10;
		foreach (var f in typeof(AIData).GetFields())
			if (f.FieldType == typeof(FloatValue)) f.SetValue(sd.aiData, Content.Value(5f));
		return sd;
	}

	// The ship's pickup detector reports the pickup in reach (the physics trigger's call).
	static void Reach(Ship ship, Pickup pickup)
	{
		ship.GetComponentInChildren<PickupDetector>().gameObject.BroadcastMessage("OnTriggerEnter", pickup.GetComponent<Collider>());
	}

	[Fact]
	public void A_destroyed_enemy_sprays_data_that_the_player_collects()
	{
		Ship ship = World();
		var enemy = Ship.Create(Enemy(ShipClasses.Common), Vector3.right * 5, Quaternion.identity, Composer.EnemyTeam);
		// Its name, which the HUD shows on a hit, from the content's text table.
		Get<Dictionary<string, Dictionary<string, string>>>(StringPool.Instance, "pools")["Actors"] = new Dictionary<string, string> { { enemy.ShipData.tag, "Drone" } };
		Hit(enemy, 1000f, ship);
		Host.Run(4f);

		Pickup[] pickups = Object.FindObjectsOfType<Pickup>();
		Clean();
		// At least the ship's worth: 0.75 x 10^1.3 for a level 10 type, with more for its level.
		Assert.InRange(Composer.Level.DroppedData, 15, 100);
		Assert.Equal(Composer.Level.DroppedData, pickups.Sum(p => ((BonusData)p.PickupData).bonusValue));
		foreach (Pickup p in pickups)
			Reach(ship, p);
		Assert.Equal(Composer.Level.DroppedData, ship.DataBuffer);
		Assert.Empty(Object.FindObjectsOfType<Pickup>());
		Clean();
	}

	// A door prefab (a sinking part with a collider, moving 2 down in 1 s) with a keypad whose
	// pad prefab has a renderer, and a room environment to colour it.
	static Door DoorWithKeypad()
	{
		var level = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
		level.levelSize = 100;
		level.nodeDensity = 0.5f;
		// The prefab is active (as prefab assets are) under an inactive holder, so it never runs.
		var holder = new GameObject("Prefabs");
		holder.SetActive(false);
		var prefab = (Door)Content.Prefab(typeof(Door), "Door");
		prefab.transform.SetParent(holder.transform, false);
		prefab.gameObject.SetActive(true);
		var part = new GameObject("Part");
		part.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Blank"));
		part.AddComponent<BoxCollider>();
		part.transform.SetParent(prefab.transform, false);
		Set(prefab, "door", part);
		Set(prefab, "moveDist", 2f);
		Set(prefab, "moveTime", 1f);
		var keypad = new GameObject("Keypad").AddComponent<Keypad>();
		keypad.transform.SetParent(prefab.transform, false);
		var pad = new GameObject("Pad");
		pad.SetActive(false);
		pad.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Blank"));
		Set(keypad, "padPrefab", pad);
		var env = new GameObject("Env").AddComponent<RoomEnvironment>();
		env.materialColors.AddRange(new[] { Color.white, Color.white, Color.white, Color.white });
		return Door.Create(Vector3.forward * 10, Quaternion.identity, null, prefab.gameObject, env);
	}

	[Fact]
	public void A_keypad_spends_a_key_to_unlock_its_door()
	{
		Ship ship = World();
		Door door = DoorWithKeypad();
		// Locked by its door key and by the room's lockdown, as the Spawner and Room do.
		door.Padlock.Lock();
		door.Padlock.Lock();
		Host.Run(1.5f);
		var keypad = door.GetComponentInChildren<Keypad>();
		Assert.False(keypad.IsInteractable(ship));

		// A key as a key cache gives it (a Key bonus: nothing in the code drops or collects one).
		Set(ship, "<Keys>k__BackingField", 1);
		Assert.True(keypad.IsInteractable(ship));
		// As Ship.UseClosestInteractable does with the interactable in reach.
		keypad.Interact(ship);
		Assert.Equal(0, ship.Keys);
		Assert.False(keypad.GetComponent<SphereCollider>().enabled);
		Assert.Equal(1, door.Padlock.LockCount);
		Host.Run(1.5f);
		Assert.Equal(0f, Get<GameObject>(door, "door").transform.position.y);

		// The lockdown ends: the door sinks by moveDist in the door's scaled space.
		door.Padlock.Unlock();
		Host.Run(1.5f);
		Assert.Equal(-4f, Get<GameObject>(door, "door").transform.position.y, 3);
		Assert.False(Get<GameObject>(door, "door").GetComponent<Collider>().enabled);

		// An unlock too many is ignored: the next lock closes the door again.
		door.Padlock.Unlock();
		door.Padlock.Lock();
		Host.Run(1.5f);
		Assert.Equal(0f, Get<GameObject>(door, "door").transform.position.y, 3);
		Assert.True(Get<GameObject>(door, "door").GetComponent<Collider>().enabled);
		Clean();
	}

	// A hit of the source's gun, as its projectile lands it (by default an enemy's).
	static void Hit(Ship target, float damage, Ship source = null)
	{
		if (!source)
		{
			source = Ship.Create(Enemy(ShipClasses.Common), Vector3.right * 5, Quaternion.identity, Composer.EnemyTeam);
			source.ChangeState(Ship.StateTypes.Dead);
		}
		var wd = Content.Gun();
		wd.damage = Content.Value(damage);
		var wp = new WeaponPacket();
		wp.Update(wd, source.ShipData, source.ShipClass, new WeaponModifier(), source.ID, 0, source.Team, false, Color.white, 0f, false);
		wp.DoHitParticles = false;
		target.ReceiveDamage(wp, new ImpactPacket(target.transform.position, Vector3.forward, Vector3.back, 9, target.transform.position, 20f));
	}

	[Fact]
	public void Hull_regenerates_from_four_seconds_after_the_last_hit()
	{
		Ship ship = World();
		Hit(ship, 40f);
		float hit = ship.Hull;
		Assert.True(hit < ship.MaxHull);

		Host.Run(3.9f);
		Assert.Equal(hit, ship.Hull);
		Host.Run(1.1f);
		Assert.InRange(ship.Hull - hit, 0.04f * ship.MaxHull, 0.06f * ship.MaxHull);
		Host.Run(20f);
		Assert.Equal(ship.MaxHull, ship.Hull);
		Clean();
	}

	static OrbitorData Orbitor()
	{
		var od = ScriptableObject.CreateInstance<OrbitorData>();
		od.meshData = Content.Mesh();
		od.weapon = Content.Gun();
		return od;
	}

	// What a destroyed ship leaves at once (as Ship.StartDeathTimer calls it), and how many data
	// sprays start.
	static (List<Pickup> drops, int sprays) Drops(Ship source)
	{
		var before = new HashSet<Object>(Object.FindObjectsOfType<Pickup>());
		before.UnionWith(Object.FindObjectsOfType<DataSpray>());
		source.ChangeState(Ship.StateTypes.Dead);
		Loot.Instance.CreateDrops(source);
		return (Object.FindObjectsOfType<Pickup>().Where(p => !before.Contains(p)).ToList(),
			Object.FindObjectsOfType<DataSpray>().Count(d => !before.Contains(d)));
	}

	[Fact]
	public void Drop_tables_follow_the_ship_class()
	{
		Ship player = World();
		Loot.Instance.orbitorPrefab = Orbitor();
		Loot.Instance.keyBarricadePrefab = ScriptableObject.CreateInstance<KeyData>();
		WeaponData gun = Content.Gun(), missile = Content.Secondary(), blade = Content.Gun(WeaponTypes.Melee);
		Ship Make(ShipClasses shipClass, WeaponData primary = null, WeaponData secondary = null)
		{
			return Ship.Create(Enemy(shipClass, primary, secondary), Vector3.right * 5, Quaternion.identity, Composer.EnemyTeam);
		}

		// A spawned ship leaves nothing, not even what it carries.
		Ship spawn = Make(ShipClasses.Rival);
		spawn.IsSpawn = true;
		spawn.AddDrop(Bonus(BonusTypes.Hull, 1));
		var none = Drops(spawn);
		Assert.Equal((0, 0), (none.drops.Count, none.sprays));

		// A rival always drops its weapons (once a level) and sprays data; melee never drops.
		var rival = Drops(Make(ShipClasses.Rival, gun, missile));
		Assert.Equal(new PickupData[] { gun, missile }, rival.drops.Select(p => p.PickupData).OrderBy(d => d == missile));
		Assert.Equal(1, rival.sprays);
		Assert.Empty(Drops(Make(ShipClasses.Rival, gun, missile)).drops);
		Assert.Empty(Drops(Make(ShipClasses.Rival, blade)).drops);

		// Orbitors of a destroyed enemy are left as pickups of their own kind.
		Ship escort = Make(ShipClasses.Rival, blade);
		OrbitorData od = Orbitor();
		escort.AddOrbitor(od);
		Assert.Same(od, Assert.Single(Drops(escort).drops).PickupData);
		Assert.Equal(0, escort.OrbitorCount);

		// A structure with a drop value sprays its credits and drops nothing else.
		Ship structure = Make(ShipClasses.Structure, Content.Gun(), Content.Secondary());
		structure.ShipData.dropParams.dropValue = 5;
		structure.ShipData.dropParams.dropType = DropTypes.Credits;
		var fixedDrop = Drops(structure);
		Assert.Equal((0, 1), (fixedDrop.drops.Count, fixedDrop.sprays));

		// A ship holding a barricade trigger drops the key that fires it.
		Ship guard = Make(ShipClasses.Rival, blade);
		guard.TriggerDrop.barricadeID = 2;
		Pickup key = Assert.Single(Drops(guard).drops);
		Assert.Same(Loot.Instance.keyBarricadePrefab, key.PickupData);
		Assert.Equal(2, key.Trigger.barricadeID);

		// A destroyed player leaves what it carries, both weapons and an orbitor for each of its
		// orbitors, and no data.
		var carried = Bonus(BonusTypes.Hull, 5);
		player.AddDrop(carried);
		player.AddOrbitor(Orbitor());
		player.AddOrbitor(Orbitor());
		var lost = Drops(player);
		Assert.Equal(new PickupData[] { carried, player.Primary.WeaponData, player.Secondary.WeaponData, Loot.Instance.orbitorPrefab, Loot.Instance.orbitorPrefab },
			lost.drops.Select(p => p.PickupData));
		Assert.Equal(0, lost.sprays);
		Clean();
	}

	static ConsumableData Consumable(string tag, float duration, float hullBonus = 0, float moveSpeed = 0)
	{
		var cd = ScriptableObject.CreateInstance<ConsumableData>();
		cd.name = cd.tag = tag;
		cd.buffData = ScriptableObject.CreateInstance<BuffData>();
		cd.buffData.duration = duration;
		cd.buffData.hullBonus = hullBonus;
		cd.buffData.shipModifier.moveSpeed = moveSpeed;
		return cd;
	}

	static DroneData Drone(BuffData buff = null)
	{
		var dd = ScriptableObject.CreateInstance<DroneData>();
		dd.droneModel = Content.Mesh();
		dd.color = SColor.Create(Color.cyan);
		dd.buffData = buff;
		return dd;
	}

	// Two items of a kind the ship holds one of, with names in the content's text table.
	PickupData[] Items(string kind)
	{
		var names = Get<Dictionary<string, Dictionary<string, string>>>(StringPool.Instance, "pools")["Equipment"];
		var items = new PickupData[2];
		for (int i = 0; i < 2; i++)
		{
			switch (kind)
			{
				case "consumable": items[i] = Consumable("tagKit" + i, 1f); break;
				case "drone": items[i] = Drone(); break;
				default: items[i] = ScriptableObject.CreateInstance<DriveData>(); break;
			}
			items[i].tag = kind + i;
			names[items[i].tag] = kind + " " + i;
		}
		return items;
	}

	[Theory]
	[InlineData("consumable", true)]
	[InlineData("drone", true)]
	[InlineData("drive", false)]
	public void A_held_item_is_swapped_at_the_interact_key_and_dropped(string kind, bool takenOnContact)
	{
		Ship ship = World();
		PickupData[] items = Items(kind);
		PickupData Held() => kind == "consumable" ? ship.Consumable : kind == "drone" ? ship.Drone.DroneData : (PickupData)ship.Drive;

		// The first is taken on contact (a drive, which the ship's type gives it, only at the
		// interact key); holding one, the next waits for the interact key, which swaps them and
		// drops the one held, locked for 2.5 s.
		Reach(ship, Pickup.Create(items[0], Vector3.zero, null));
		if (!takenOnContact)
		{
			Assert.Same(ship.ShipData.drive, Held());
			ship.UseClosestInteractable();
			Host.Frame();
		}
		Assert.Same(items[0], Held());
		Host.Frame();
		Pickup next = Pickup.Create(items[1], Vector3.zero, null);
		Reach(ship, next);
		Assert.Same(items[0], Held());
		// Out of reach again, it is not taken.
		ship.GetComponentInChildren<PickupDetector>().gameObject.BroadcastMessage("OnTriggerExit", next.GetComponent<Collider>());
		ship.UseClosestInteractable();
		Assert.Same(items[0], Held());
		Reach(ship, next);
		ship.UseClosestInteractable();
		Assert.Same(items[1], Held());
		Pickup dropped = Assert.Single(Object.FindObjectsOfType<Pickup>(), p => p.PickupData == items[0]);
		Assert.Equal(2.5f, dropped.PickupLock);
		// The popup names the item from the text table.
		Assert.Contains(kind + " 1", Object.FindObjectsOfType<TextPopup>().Select(t => t.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
		Clean();
	}

	[Fact]
	public void A_consumable_or_drone_used_lends_its_buff_for_its_duration()
	{
		Ship ship = World();
		ship.AddConsumable(Consumable("tagBoost", 1f, moveSpeed: 0.5f));
		ship.ActivateConsumable();
		Assert.Null(ship.Consumable);
		Assert.Equal(0.5f, ship.ShipModifier.moveSpeed);
		Host.Run(0.9f);
		Assert.Equal(0.5f, ship.ShipModifier.moveSpeed);
		Host.Run(0.2f);
		Assert.Equal(0f, ship.ShipModifier.moveSpeed);

		// A drone lends its buff the same way, once: used, it is gone.
		ship.AddDrone(Drone(Consumable("tagBoost", 1f, moveSpeed: 0.5f).buffData));
		ship.ActivateDrone();
		Assert.Null(ship.Drone.DroneData);
		Assert.Equal(0.5f, ship.ShipModifier.moveSpeed);
		Host.Run(1.1f);
		Assert.Equal(0f, ship.ShipModifier.moveSpeed);

		// A repair adds hullBonus per second in half-second ticks, from the start.
		Hit(ship, 50f);
		float hull = ship.Hull;
		ship.AddConsumable(Consumable("tagRepair", 1.2f, hullBonus: 10));
		ship.ActivateConsumable();
		Host.Run(1.3f);
		Assert.Equal(hull + 15f, ship.Hull);
		Clean();
	}

	[Fact]
	public void A_buff_whose_ship_is_gone_despawns()
	{
		Ship ship = World();
		ship.AddConsumable(Consumable("tagBoost", 5f, moveSpeed: 0.5f));
		ship.ActivateConsumable();
		Host.Frame();
		// The player's ship is despawned at its death, and the pool hands it to the next ship.
		ship.Despawn();
		Ship.Create(Content.Ship(ShipClasses.Player, Content.Gun()), Vector3.zero, Quaternion.identity, Composer.PlayerTeam);
		Host.Run(0.5f);
		Assert.Empty(Object.FindObjectsOfType<Buff>());
		Clean();
	}

	[Fact]
	public void Orbitors_collected_stop_at_four()
	{
		Ship ship = World();
		for (int i = 0; i < 5; i++)
			Reach(ship, Pickup.Create(Orbitor(), Vector3.zero, null));
		Assert.Equal(4, ship.OrbitorCount);
		Assert.Empty(Object.FindObjectsOfType<Pickup>());
		Clean();
	}

	[Fact]
	public void Dropped_bonuses_expire_while_keys_and_power_stay()
	{
		World();
		Pickup data = Pickup.Create(Bonus(BonusTypes.Data, 1), Vector3.zero, null);
		Pickup power = Pickup.Create(Bonus(BonusTypes.Power, 1), Vector3.zero, null);
		Pickup key = Pickup.Create(ScriptableObject.CreateInstance<KeyData>(), Vector3.zero, null);
		// 11 s, give or take half.
		Host.Run(5.4f);
		Assert.True(data.gameObject.activeSelf);
		Host.Run(11.2f);
		Assert.False(data.gameObject.activeSelf);
		Assert.True(power.gameObject.activeSelf);
		Assert.True(key.gameObject.activeSelf);
		Clean();
	}

	[Fact]
	public void A_barricade_blows_once_when_its_last_detonator_fires()
	{
		World();
		var level = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
		level.levelSize = 100;
		level.nodeDensity = 0.5f;
		// The barricade prefab: active (as prefab assets are) under an inactive holder, with its
		// renderer.
		Barricade prefab = SharedAssets.Instance.fx.barricade;
		var holder = new GameObject("Prefabs");
		holder.SetActive(false);
		prefab.transform.SetParent(holder.transform, false);
		prefab.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Blank"));
		prefab.gameObject.SetActive(true);
		var env = new GameObject("Env").AddComponent<RoomEnvironment>();
		env.materialColors.AddRange(new[] { Color.white, Color.white, Color.white, Color.white });
		Barricade barricade = Barricade.Create(Vector3.zero, Quaternion.identity, null, env, Color.red);

		// Two detonators lock it (as the Spawner does); each one fired unlocks it once.
		barricade.Padlock.Lock();
		barricade.Padlock.Lock();
		barricade.Padlock.Unlock();
		Assert.True(barricade.gameObject.activeSelf);
		barricade.Padlock.Unlock();
		Assert.False(barricade.gameObject.activeSelf);
		int shockwaves = Object.FindObjectsOfType<FXShockwave>().Length;
		Assert.Equal(1, shockwaves);
		// A trigger zone firing it after that blows nothing more.
		barricade.Fire(null);
		Assert.Equal(shockwaves, Object.FindObjectsOfType<FXShockwave>().Length);
		Clean();
	}

	[Fact]
	public void A_structure_drops_a_weapon_nobody_has_or_an_upgrade_by_weight()
	{
		Ship ship = World();
		Composer.Instance.LoadSession(new Session(5, Session.Modes.Global, null, Singleton<GameManager>.Instance.Players));
		WeaponData held = ship.Primary.WeaponData, primary = Content.Gun(), secondary = Content.Secondary(), tooHigh = Content.Gun();
		primary.level = secondary.level = 3;
		tooHigh.level = 7;
		var upgrade = ScriptableObject.CreateInstance<UpgradeData>();
		upgrade.level = 3;
		var library = ScriptableObject.CreateInstance<PickupLibrary>();
		Set(library, "weapons", new List<WeaponData> { held, primary, secondary, tooHigh });
		Set(library, "upgrades", new List<UpgradeData> { upgrade });
		var pool = new PickupPool(library);
		var structure = Ship.Create(Enemy(ShipClasses.Structure), Vector3.right * 5, Quaternion.identity, Composer.EnemyTeam);
		structure.ShipData.dropParams.dropValue = 1;
		structure.ShipData.dropParams.dropType = DropTypes.Random;

		// Each on a level of difficulty 2 (drops of level 3): half upgrades, and weapons of at
		// most three levels more that no player holds, primaries at 0.35 the weight of
		// secondaries; the drop is kept as dropped on the level.
		Random.InitState(3);
		var counts = new Dictionary<PickupData, int> { { primary, 0 }, { secondary, 0 }, { upgrade, 0 } };
		for (int i = 0; i < 300; i++)
		{
			Set(Composer.Instance, "level", new Level { difficulty = 2, pickupPool = pool });
			Pickup drop = Assert.Single(Drops(structure).drops);
			counts[drop.PickupData]++;
			Assert.True(Composer.Level.HasDropped(drop.PickupData));
			drop.Despawn();
		}
		Assert.InRange(counts[upgrade], 120, 180);
		Assert.InRange(counts[primary] / (float)(counts[primary] + counts[secondary]), 0.15f, 0.4f);
		Clean();
	}
}
