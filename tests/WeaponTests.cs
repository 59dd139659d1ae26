using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class WeaponTests : GameTest, System.IDisposable
{
	readonly ITestOutputHelper output;
	// Scene 0 booted (its GameManager and GameSettings), the shared assets of a level.
	public WeaponTests(ITestOutputHelper output)
	{
		this.output = output;
		Scene0.Build();
		Host.Frame();
		Content.Assets();
	}
	public void Dispose() { foreach (string line in log) output.WriteLine(line); }

	static Ship Make(ShipClasses shipClass, Vector3 at, short team, WeaponData primary = null)
	{
		Ship ship = Ship.Create(Content.Ship(shipClass, primary), at, Quaternion.identity, team);
		if (shipClass == ShipClasses.Player)
		{
			// Player 1's ship, with the canvas its popups go to and the main camera's
			// aberration (which a hit kicks), as SetupPlayer sets them.
			GameManager.Instance.Players[0].ShipID = ship.ID;
			GameManager.Instance.Players[0].canvas = Object.FindObjectOfType<Canvas>();
			GameObject camera = Camera.main.gameObject;
			camera.AddComponent<UnityStandardAssets.CinematicEffects.LensAberrations>();
			camera.AddComponent<DamageAberration>();
		}
		return ship;
	}

	// Projectile.CollisionCheck finds what the shot meets by an overlap (ships) or a ray (walls),
	// which the stand-in's physics never finds: the projectile's hit, as that check hands it on.
	static void Hit(Projectile p, IHittable hittable, Transform target)
	{
		var ip = new ImpactPacket(p.transform.position, p.transform.forward, -p.transform.forward, target.gameObject.layer, target.position, p.MoveSpeed);
		typeof(Projectile).GetMethod("DoHit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(p, new object[] { ip, hittable, target });
	}

	static void Strike(Projectile p, Ship s) => Hit(p, s, s.transform);

	static Projectile[] Shots() => Object.FindObjectsOfType<Projectile>().Where(p => p.gameObject.activeInHierarchy).ToArray();

	// A player's gun fires on an enemy 10 ahead (facing it); each shot gets there in 0.4 s and
	// ends on it. Two shots of 60 on a hull of 100: the first leaves 40, the second kills (a dying
	// ship gets half its hull back to take more hits); the ship explodes and is gone.
	[Fact]
	public void A_gun_shot_flies_to_an_enemy_and_its_hits_kill_it()
	{
		var gun = Content.Gun();
		gun.damage = Content.Value(60f);
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		Ship enemy = Make(ShipClasses.Common, new Vector3(0, 0, 10), Composer.EnemyTeam);
		enemy.transform.rotation = Quaternion.Euler(0, 180, 0);
		Host.Frame();

		foreach (float hull in new[] { 40f, 50f })
		{
			Assert.True(player.Primary.Fire());
			Projectile shot = Shots().Single();
			float fired = Time.time;
			while (Vector3.Distance(shot.transform.position, enemy.transform.position) > enemy.CollisionRadius)
				Host.Frame();
			Assert.InRange(Time.time - fired, 0.35f, 0.5f);
			Strike(shot, enemy);
			Assert.Equal(hull, enemy.Hull);
			Host.Frame();
			Assert.Empty(Shots());
			Host.Run(0.2f);
		}
		Assert.NotEqual(Ship.StateTypes.Alive, enemy.State);
		Assert.NotEmpty(Object.FindObjectsOfType<FXExplosion>());
		Host.Run(5f);
		Assert.Equal(Ship.StateTypes.Despawned, enemy.State);
		Assert.False(enemy.gameObject.activeInHierarchy);
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
	}

	// Each weapon type fires what it makes: a projectile, a beam, a ray, a blade swing, an area of
	// effect (with a gravity well), a spawned ship of the owner's team.
	[Theory]
	[InlineData(WeaponTypes.Projectile, typeof(Projectile))]
	[InlineData(WeaponTypes.Beam, typeof(Beam))]
	[InlineData(WeaponTypes.Ray, typeof(WRay))]
	[InlineData(WeaponTypes.Melee, typeof(Blade))]
	[InlineData(WeaponTypes.AreaOfEffect, typeof(GravityWell))]
	[InlineData(WeaponTypes.Spawn, typeof(Ship))]
	public void Each_weapon_type_fires_what_it_makes(WeaponTypes type, System.Type made)
	{
		var wd = Content.Gun(type);
		wd.aiSpeed = wd.speed;
		wd.lifetime = Content.Value(5f);
		wd.beamData = ScriptableObject.CreateInstance<BeamData>();
		wd.beamData.material = new Material(Shader.Find("Blank"));
		wd.beamData.endGlow = ScriptableObject.CreateInstance<Glow>();
		wd.rayData = ScriptableObject.CreateInstance<WRayData>();
		wd.rayData.material = new Material(Shader.Find("Blank"));
		wd.rayData.lifetime = 0.2f;
		wd.bladeData = ScriptableObject.CreateInstance<BladeData>();
		wd.bladeData.model = Content.Mesh();
		wd.bladeData.spinRate = 360f;
		wd.bladeData.spinDir = Vector3.up;
		wd.areaOfEffectData = ScriptableObject.CreateInstance<AreaOfEffectData>();
		wd.areaOfEffectData.radius = Content.Value(4f);
		wd.areaOfEffectData.lifetime = Content.Value(1f);
		wd.areaOfEffectData.damage = Content.Value(10f);
		wd.areaOfEffectData.playerColor = wd.areaOfEffectData.enemyColor = SColor.Create(Color.white);
		wd.areaOfEffectData.hitSound = ScriptableObject.CreateInstance<StringValue>();
		wd.gravityWellData = ScriptableObject.CreateInstance<GravityWellData>();
		wd.gravityWellData.radius = Content.Value(4f);
		wd.gravityWellData.lifetime = Content.Value(1f);
		wd.gravityWellData.color = SColor.Create(Color.white);
		wd.spawnData = Content.Ship(ShipClasses.Common);
		wd.spawnData.aiData = ScriptableObject.CreateInstance<AIData>();
		foreach (var field in typeof(AIData).GetFields())
			if (field.FieldType == typeof(FloatValue)) field.SetValue(wd.spawnData.aiData, Content.Value(1f));
		Ship ship = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, wd);
		Host.Frame();
		int before = Object.FindObjectsOfType(made).Length;

		Assert.True(ship.Primary.Fire());
		if (type == WeaponTypes.Spawn)
		{
			// (The spawned ship's AI needs a level's rooms to run.)
			Assert.Contains(Object.FindObjectsOfType<Ship>(), s => s != ship && s.Team == ship.Team && s.ShipClass == ShipClasses.Common);
			return;
		}
		Host.Frame();
		if (type == WeaponTypes.Melee)
			Assert.NotEqual(Quaternion.identity, Object.FindObjectsOfType<Blade>().Single().transform.localRotation);
		else
			Assert.Equal(before + 1, Object.FindObjectsOfType(made).Length);
		if (type == WeaponTypes.AreaOfEffect)
			Assert.Single(Object.FindObjectsOfType<AreaOfEffect>());
		Host.Run(1f);
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
	}

	// A hit's damage (20 here) grows from the flank (x1.25) and the rear (x1.5) of an enemy ship;
	// the player's ship takes it the same from any side.
	[Theory]
	[InlineData(ShipClasses.Common, 180f, 80f)]
	[InlineData(ShipClasses.Common, 60f, 75f)]
	[InlineData(ShipClasses.Common, 0f, 70f)]
	[InlineData(ShipClasses.Player, 0f, 80f)]
	public void A_hit_from_the_flank_or_the_rear_does_more(ShipClasses target, float yaw, float hull)
	{
		var gun = Content.Gun();
		gun.damage = Content.Value(20f);
		Ship shooter = Make(ShipClasses.Common, Vector3.zero, 2, gun);
		Ship ship = Make(target, new Vector3(0, 0, 2), target == ShipClasses.Player ? Composer.PlayerTeam : Composer.EnemyTeam);
		ship.transform.rotation = Quaternion.Euler(0, yaw, 0);
		shooter.Primary.Fire();
		Strike(Shots().Single(), ship);
		Assert.Equal(hull, ship.Hull, 3);
	}

	// Damage 20, each hit head on: a player's shot does not hurt another player; a player's own
	// shot coming back hurts it by a quarter; a shielded ship takes none.
	[Fact]
	public void Shields_teams_and_own_shots_change_what_a_hit_does()
	{
		var gun = Content.Gun();
		gun.damage = gun.aiDamage = Content.Value(20f);
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		Ship wingman = Make(ShipClasses.Player, new Vector3(0, 0, 2), Composer.PlayerTeam);
		Ship other = Make(ShipClasses.Common, new Vector3(0, 0, -4), Composer.EnemyTeam);
		wingman.transform.rotation = Quaternion.Euler(0, 180, 0);
		Assert.True(player.Primary.Fire());
		Strike(Shots().Single(), wingman);
		Assert.Equal(100f, wingman.Hull);

		Host.Run(0.5f);
		Assert.True(player.Primary.Fire());
		Strike(Shots().Single(), player);
		Assert.Equal(95f, player.Hull);

		var shield = ScriptableObject.CreateInstance<BuffData>();
		shield.shield = true;
		shield.duration = 5f;
		Buff.Create(other.ID, shield);
		Host.Run(0.5f);
		Assert.True(other.IsShielded);
		Assert.True(player.Primary.Fire());
		Strike(Shots().Single(), other);
		Assert.Equal(100f, other.Hull);
	}

	// A head-on hit yaws the ship, which hands the turn on to the turret it carries (a ship of its
	// own that follows the hull) and takes the hit.
	[Fact]
	public void A_ship_carrying_a_turret_takes_a_head_on_hit()
	{
		var gun = Content.Gun();
		gun.damage = Content.Value(20f);
		gun.impactForce = Content.Value(10f);
		ShipData carrier = Content.Ship(ShipClasses.Common);
		ShipData turret = Content.Ship(ShipClasses.Common);
		turret.aiData = ScriptableObject.CreateInstance<AIData>();
		carrier.turrets.Add(new TurretParams { prefab = turret });
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		Ship enemy = Ship.Create(carrier, new Vector3(0, 0, 4), Quaternion.Euler(0, 180, 0), Composer.EnemyTeam);
		Assert.True(player.Primary.Fire());
		Strike(Shots().Single(), enemy);
		Assert.Equal(80f, enemy.Hull);
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
	}

	// A penetrating shot goes on through a ship, damaging it once while it passes; a plain shot
	// ends on the first ship it hits.
	[Theory]
	[InlineData(true, 80f, 80f)]
	[InlineData(false, 80f, 100f)]
	public void A_penetrating_shot_goes_through_ships(bool penetrate, float first, float second)
	{
		var gun = Content.Gun();
		gun.damage = Content.Value(20f);
		gun.damageFlags.penetrate = penetrate;
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		Ship a = Make(ShipClasses.Common, new Vector3(0, 0, 3), Composer.EnemyTeam);
		Ship b = Make(ShipClasses.Common, new Vector3(0, 0, 6), Composer.EnemyTeam);
		a.transform.rotation = b.transform.rotation = Quaternion.Euler(0, 180, 0);
		Assert.True(player.Primary.Fire());
		Projectile shot = Shots().Single();
		Strike(shot, a);
		if (penetrate)
		{
			Strike(shot, a);
			Assert.Same(shot, Shots().Single());
			Strike(shot, b);
		}
		else
			Assert.Empty(Shots());
		Assert.Equal(first, a.Hull);
		Assert.Equal(second, b.Hull);
	}

	// A blast of radius 4 on a ship (radius 1): the distance to the ship's edge scales the
	// damage by 2p - p*p of p = 1 - distance / radius; past the radius the ship is not hit.
	// (RadiusDamage hands each collider its overlap query finds to GetRadiusImpact.)
	[Theory]
	[InlineData(3f, 0.75f)]
	[InlineData(5f, 0f)]
	[InlineData(6f, -1f)]
	public void Splash_damage_falls_off_with_distance(float at, float factor)
	{
		Ship ship = Make(ShipClasses.Common, new Vector3(0, 0, at), Composer.EnemyTeam);

		var args = new object[] { Vector3.zero, 4f, ship.GetComponent<Collider>(), DamageFalloffTypes.ExpIn, 1f, null };
		bool hit = (bool)typeof(Weapon).GetMethod("GetRadiusImpact", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, args);
		Assert.Equal(factor >= 0, hit);
		if (hit)
			Assert.Equal(factor, ((ImpactPacket)args[5]).DamageMod, 3);
	}

	// A fan of shots spreads evenly on both sides of the barrel: an odd count keeps one shot
	// straight ahead.
	[Theory]
	[InlineData(3, new[] { -11.667f, 0f, 11.667f })]
	[InlineData(4, new[] { -15f, -5f, 5f, 15f })]
	public void A_fan_spreads_its_shots_evenly(int count, float[] yaws)
	{
		var gun = Content.Gun();
		gun.projectileCount = count;
		gun.spreadData = ScriptableObject.CreateInstance<SpreadData>();
		gun.spreadData.type = SpreadTypes.Fan;
		gun.spreadData.amount = 10f;
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		Assert.True(player.Primary.Fire());
		var fired = Shots().Select(p => (float)(System.Math.Atan2(p.transform.forward.x, p.transform.forward.z) * 180 / System.Math.PI)).OrderBy(a => a).ToArray();
		Assert.Equal(yaws.Length, fired.Length);
		for (int i = 0; i < yaws.Length; i++)
			Assert.Equal(yaws[i], fired[i], 2);
	}

	// A homing shot takes for target a live enemy ship or an enemy mine, nothing of its own side;
	// it keeps tracking a target ahead, and drops one behind it when it tracks only ahead.
	[Fact]
	public void A_homing_shot_chooses_and_keeps_only_enemy_targets()
	{
		var layer = Content.Gun();
		layer.projectileData.type = ProjectileTypes.Mine;
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, layer);
		Ship enemy = Make(ShipClasses.Common, new Vector3(0, 0, 10), Composer.EnemyTeam, layer);
		Ship behind = Make(ShipClasses.Common, new Vector3(0, 0, -10), Composer.EnemyTeam);
		Ship dead = Make(ShipClasses.Common, new Vector3(10, 0, 0), Composer.EnemyTeam);
		dead.KillSelf();
		player.Primary.Fire();
		enemy.Primary.Fire();
		Projectile ours = Shots().Single(p => p.Team == player.Team), theirs = Shots().Single(p => p.Team == enemy.Team);

		short team = player.Team;
		Assert.True(Weapon.IsValidHomingTarget(team, enemy.ID));
		Assert.True(Weapon.IsValidHomingTarget(team, theirs.ID));
		Assert.False(Weapon.IsValidHomingTarget(team, player.ID));
		Assert.False(Weapon.IsValidHomingTarget(team, ours.ID));
		Assert.False(Weapon.IsValidHomingTarget(team, dead.ID));
		Assert.False(Weapon.IsValidHomingTarget(team, -1));

		var homing = ScriptableObject.CreateInstance<HomingData>();
		Assert.True(Weapon.CanHomingTrackTarget(Vector3.zero, Vector3.forward, behind.ID, homing));
		homing.directionalTracking = true;
		Assert.True(Weapon.CanHomingTrackTarget(Vector3.zero, Vector3.forward, enemy.ID, homing));
		Assert.False(Weapon.CanHomingTrackTarget(Vector3.zero, Vector3.forward, behind.ID, homing));
	}

	// A shot ends at its range (30 at 20 a second); a mine, which does not travel it, ends at its
	// weapon's lifetime (2 s).
	[Theory]
	[InlineData(ProjectileTypes.Orb, 1.4f, 1.7f)]
	[InlineData(ProjectileTypes.Mine, 1.9f, 2.2f)]
	public void A_shot_ends_at_its_range_and_a_mine_at_its_lifetime(ProjectileTypes type, float alive, float gone)
	{
		var gun = Content.Gun();
		gun.projectileData.type = type;
		gun.radius = Content.Value(0f);
		gun.lifetime = Content.Value(2f);
		gun.range = Content.Value(type == ProjectileTypes.Orb ? 30f : 1000f);
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		Assert.True(player.Primary.Fire());
		Host.Run(alive);
		Assert.Single(Shots());
		Host.Run(gone - alive);
		Assert.Empty(Shots());
	}

	// A grenade bursts once it has slowed down (below 4 a second, after its first second) into its
	// fragments, fanned out along its heading.
	[Fact]
	public void A_grenade_bursts_into_its_fragments_when_it_slows_down()
	{
		var shard = Content.Gun();
		shard.projectileData.type = ProjectileTypes.Orb;
		shard.radius = Content.Value(0f);
		shard.spreadData = ScriptableObject.CreateInstance<SpreadData>();
		shard.spreadData.type = SpreadTypes.Fan;
		shard.spreadData.amount = 10f;
		var grenade = Content.Gun();
		grenade.projectileData.type = ProjectileTypes.Grenade;
		grenade.projectileData.movement = Content.Movement(20f, 0f);
		grenade.projectileData.movement.moveDecel = 0.05f;
		grenade.range = Content.Value(100f);
		grenade.fragmentData = ScriptableObject.CreateInstance<FragmentData>();
		grenade.fragmentData.weaponData = shard;
		grenade.fragmentData.count = 3;
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, grenade);
		Assert.True(player.Primary.Fire());
		Projectile thrown = Shots().Single();
		Host.Run(0.9f);
		Assert.Same(thrown, Shots().Single());
		Assert.True(thrown.GetComponent<Rigidbody>().velocity.magnitude < 4f);
		Host.Run(0.2f);
		var fragments = Shots();
		Assert.Equal(3, fragments.Length);
		Assert.All(fragments, f => Assert.Equal(ProjectileTypes.Orb, f.Type));
		Assert.All(fragments, f => Assert.True(Vector3.Angle(Vector3.forward, f.transform.forward) < 15f));
	}

	// A shot that may bounce once turns back off a wall and flies on; at the next wall it ends.
	[Fact]
	public void A_bouncing_shot_turns_off_a_wall_and_ends_at_the_next()
	{
		var gun = Content.Gun();
		gun.projectileData.type = ProjectileTypes.Orb;
		gun.radius = Content.Value(0f);
		gun.bounceData = ScriptableObject.CreateInstance<BounceData>();
		gun.bounceData.maxBounces = 1;
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		var wall = new GameObject("Wall") { layer = Layers.ValueToID[Layers.Value.Terrain] }.transform;
		Assert.True(player.Primary.Fire());
		Projectile shot = Shots().Single();
		Hit(shot, null, wall);
		Assert.Same(shot, Shots().Single());
		Assert.True(Vector3.Angle(Vector3.back, shot.transform.forward) < 1f);
		Host.Run(0.2f);
		Assert.True(shot.transform.position.z < 0f);
		Hit(shot, null, wall);
		Assert.Empty(Shots());
	}

	// A forcefield turns a shot back unharmed; the shot, reflected, ignores the friendly-fire
	// rules from then on: it may hit its shooter, and it hurts the shooter's wingman.
	[Fact]
	public void A_shot_a_forcefield_turns_back_ignores_friendly_fire()
	{
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, Content.Gun());
		Ship wingman = Make(ShipClasses.Player, new Vector3(2, 0, 0), Composer.PlayerTeam);
		var field = (Forcefield)Content.Prefab(typeof(Forcefield), "Forcefield");
		Assert.True(player.Primary.Fire());
		Projectile shot = Shots().Single();
		Hit(shot, field, field.transform);
		Assert.Same(shot, Shots().Single());
		Assert.True(Vector3.Angle(Vector3.back, shot.transform.forward) < 1f);

		Assert.True(Projectile.CanHit(shot.Collider, player.Collider, Get<WeaponPacket>(shot, "weaponPacket"), shot.CanHitOwner));
		Strike(shot, wingman);
		Assert.Equal(90f, wingman.Hull);
	}

	// A ship killed outright explodes at once, and its death weapon goes off as it does, with a
	// shot that ignores the friendly-fire rules.
	[Fact]
	public void An_exploding_ship_fires_its_death_weapon()
	{
		var gun = Content.Gun();
		gun.damage = Content.Value(200f);
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		ShipData mine = Content.Ship(ShipClasses.Common);
		mine.onDeathWeapon = Content.Gun();
		Ship enemy = Ship.Create(mine, new Vector3(0, 0, 3), Quaternion.Euler(0, 180, 0), Composer.EnemyTeam);
		Assert.True(player.Primary.Fire());
		Strike(Shots().Single(), enemy);
		Projectile burst = Shots().Single();
		Assert.Equal(enemy.Team, burst.Team);
		Assert.True(Get<WeaponPacket>(burst, "weaponPacket").BypassFriendlyFire);
		Host.Run(3f);
		Assert.Equal(Ship.StateTypes.Despawned, enemy.State);
	}

	// A fire weapon's hit bursts into three fires that slide apart from it, slowing down, each
	// burning its lifetime (3 s, give or take a quarter) on the floor, then fading out over 1 s;
	// over a hole a fire's life is cut to about 1 s.
	[Fact]
	public void A_fire_shot_bursts_into_fires_that_burn_out_and_die_sooner_over_a_hole()
	{
		var gun = Content.Gun();
		gun.fireData = ScriptableObject.CreateInstance<FireData>();
		gun.fireData.lifetime = Content.Value(3f);
		gun.fireData.color = SColor.Create(Color.red);
		gun.fireData.burstSound = ScriptableObject.CreateInstance<StringValue>();
		var aoe = gun.fireData.areaOfEffectData = ScriptableObject.CreateInstance<AreaOfEffectData>();
		aoe.radius = aoe.lifetime = aoe.damage = Content.Value(1f);
		aoe.playerColor = aoe.enemyColor = SColor.Create(Color.red);
		aoe.hitSound = ScriptableObject.CreateInstance<StringValue>();
		Ship player = Make(ShipClasses.Player, Vector3.zero, Composer.PlayerTeam, gun);
		Ship enemy = Make(ShipClasses.Common, new Vector3(0, 0, 2), Composer.EnemyTeam);
		var grid = AstarPath.active.data.gridGraph;
		grid.SetDimensions(20, 20, 1f);
		grid.Scan();
		System.Func<Fire[]> fires = () => Object.FindObjectsOfType<Fire>().Where(f => f.gameObject.activeInHierarchy).ToArray();

		foreach (uint tag in new uint[] { PathingHelper.floorTag, PathingHelper.holeTag })
		{
			grid.GetNodes(n => n.Tag = tag);
			Host.Run(0.5f);
			Assert.True(player.Primary.Fire());
			Strike(Shots().Single(), enemy);
			Fire[] burst = fires();
			Assert.Equal(3, burst.Length);
			Host.Run(0.2f);
			Vector3[] at = burst.Select(f => f.transform.position).ToArray();
			float[] speed = burst.Select(f => f.GetComponent<Rigidbody>().velocity.magnitude).ToArray();
			Assert.All(at, p => Assert.True(Vector3.Distance(p, enemy.transform.position) > 1f));
			Assert.True(Vector3.Distance(at[0], at[1]) > 0.1f && Vector3.Distance(at[1], at[2]) > 0.1f);
			Assert.NotEmpty(Object.FindObjectsOfType<AreaOfEffect>());
			Host.Run(0.5f);
			for (int i = 0; i < 3; i++)
				Assert.True(burst[i].GetComponent<Rigidbody>().velocity.magnitude < speed[i]);
			// At 3.2 s a floor fire (lifetime 2.25 s or more) burns or fades still; one over a
			// hole (1.25 s at most) is gone; a floor fire is gone by 4.9 s (3.75 s and the fade).
			Host.Run(2.5f);
			Assert.Equal(tag == PathingHelper.floorTag ? 3 : 0, fires().Length);
			Host.Run(1.7f);
			Assert.Empty(fires());
		}
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
	}
}
