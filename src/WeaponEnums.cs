public enum WeaponClass { Primary, Secondary }

/// <summary>
/// Projectile comes first: it is default(WeaponTypes) (WeaponData.UseSyncFire).
/// </summary>
public enum WeaponTypes { Projectile, Beam, Ray, Melee, AreaOfEffect, Spawn }

public enum ProjectileTypes { Mine, Grenade, Orb }

public enum SpreadTypes { Random, Fan, Shotgun }

public enum DamageFalloffTypes { Constant, ExpIn }

public enum WeaponEventTypes { AmmoChanged }

public enum EffectTypes { Arc }

public enum ChargeTypes { }
