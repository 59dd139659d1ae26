using UnityEngine;

/// <summary>
/// The least game content the tests need, built in code (the game's assets are not here).
/// </summary>
public static class Content
{
	// SharedAssets (the scene's effect prefabs): each prefab field holds a blank, inactive prefab
	// with that component, each material field a blank material.
	public static SharedAssets Assets()
	{
		if (Object.FindObjectOfType<SharedAssets>()) return SharedAssets.Instance;
		var go = new GameObject("SharedAssets");
		go.SetActive(false);
		var assets = go.AddComponent<SharedAssets>();
		foreach (var field in typeof(SharedFX).GetFields())
		{
			if (typeof(Component).IsAssignableFrom(field.FieldType))
				field.SetValue(assets.fx, Prefab(field.FieldType, field.Name));
			else if (field.FieldType == typeof(Material))
				field.SetValue(assets.fx, new Material(Shader.Find("Blank")));
		}
		go.SetActive(true);
		return assets;
	}

	// A prefab: an inactive object (so nothing runs until it is spawned) with the component.
	public static Component Prefab(System.Type type, string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return type == typeof(Transform) ? go.transform : go.AddComponent(type);
	}

	public static FloatValue Value(float value)
	{
		var v = ScriptableObject.CreateInstance<FloatValue>();
		v.value = value;
		return v;
	}

	public static MovementPreset Movement(float moveSpeed, float turnSpeed)
	{
		var m = ScriptableObject.CreateInstance<MovementPreset>();
		m.moveSpeed = moveSpeed;
		m.moveDecel = moveSpeed;
		m.turnSpeed = turnSpeed;
		m.turnAccel = turnSpeed;
		m.turnDecel = turnSpeed;
		return m;
	}

	// A ship type: a model of radius 1 with one hardpoint in each set (primary, secondary, sync
	// fire) at its nose, hull 100, energy 100, and the given class and weapons.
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
		sd.modelData.meshData = new MeshData();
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
		wd.projectileData.model = new MeshData();
		return wd;
	}
}
