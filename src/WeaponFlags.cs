using System;

/// <summary>
/// What a hit does beyond damage.
/// </summary>
[Serializable]
public class DamageFlags
{
	public bool penetrate, flash, freeze, convert, orb;
}

/// <summary>
/// How a weapon fires and how its shots look and move.
/// </summary>
[Serializable]
public class WeaponFlags
{
	public bool noLight, randomizeZ, randomizeRange, rotateX, rotateY, rotateZ, charged, danger;
	public bool randomMovement, syncFire, fireFromCenter, silenced;
}
