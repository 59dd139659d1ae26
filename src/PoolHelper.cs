using PathologicalGames;

/// <summary>
/// Maps the pooled object kinds onto the named PoolManager pools ("Actors", "Equipment", "UI", "FX").
/// </summary>
public static class PoolHelper
{
	public enum Types
	{
		Entities, Barrel, FX, Blast, Beam, Bulletcasing, Corona, Explosion, DebrisLarge, DebrisSmall,
		Fireball, Flash, Light, MissileFlare, Model, MuzzleFlash, Pickup, Projectile, Pulse, Ring,
		Ship, Sparks, Trail, UI, Weapon, WeaponTrail
	}

	public static SpawnPool Get(Types type)
	{
		return PoolManager.Pools[GetName(type)];
	}

	static string GetName(Types type)
	{
		switch (type)
		{
			// Turrets made by Ship.Create are despawned through Pools["Actors"] (Ship.OnDespawned).
			case Types.Entities:
			case Types.Ship:
				return "Actors";
			case Types.Pickup:
			case Types.Weapon:
				return "Equipment";
			case Types.UI:
				return "UI";
			default:
				return "FX";
		}
	}
}
