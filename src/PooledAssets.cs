/*
 * Gives static access to a set of effect and weapon objects assigned in the inspector on the
 * PooledAssets singleton. Most properties return the referenced component's Transform, while Beam,
 * MissileFlare, Pulse and Fireball return the component itself. Every property reads Instance, so
 * the singleton must be present before a property is used. Each field must also be assigned first.
 */
using UnityEngine;

public class PooledAssets : Singleton<PooledAssets> 
{
	/// <summary>
	/// Each reference is set in the inspector and stays unassigned until then; its static property
	/// below reads it.
	/// </summary>
	[SerializeField] DataSpray dataSpray = default;
	[SerializeField] Orbitor orbitor = default;
	[SerializeField] FXWeaponTrail weaponTrail = default;
	[SerializeField] FXShockwave shockwave = default;
	[SerializeField] FXRipple ripple = default;
	[SerializeField] FXFlameTrail flameTrail = default;
	[SerializeField] AreaOfEffect areaOfEffect = default;
	[SerializeField] FXMuzzleFlash muzzleFlash = default;
	[SerializeField] FXCharge charge = default;
	[SerializeField] FXRing ring = default;
	[SerializeField] FXSparks sparks = default;
	[SerializeField] FXGlow glow = default;
	[SerializeField] Bulletcasing bulletcasing = default;
	[SerializeField] FXWeaponGlow weaponGlow = default;
	[SerializeField] FXGeneric keyGlow = default;
	[SerializeField] FXGeneric upgradeGlow = default;

	[SerializeField] Blade blade = default;
	[SerializeField] Beam beam = default;
	[SerializeField] WRay ray = default;
	[SerializeField] Fire fire = default;
	[SerializeField] DroneModel droneModel = default;
	[SerializeField] Buff buff = default;
	[SerializeField] HBuff hBuff = default;

	[SerializeField] FXDecal decal = default;
	[SerializeField] FXOverload overload = default;
	[SerializeField] FXConvert convert = default;
	[SerializeField] FXJump jump = default;
	[SerializeField] HAlert alert = default;

	[SerializeField] FXMissileFlare missileFlare = default;
	[SerializeField] FXPulse pulse = default;
	[SerializeField] FXFireball fireball = default;

	
	/// <summary>
	/// Reading .transform means an unassigned field throws here instead of returning null.
	/// </summary>
	public static Transform DataSpray => Instance.dataSpray.transform;
	public static Transform Orbitor => Instance.orbitor.transform;
	public static Transform WeaponTrail => Instance.weaponTrail.transform;
	public static Transform Shockwave => Instance.shockwave.transform;
	public static Transform Ripple => Instance.ripple.transform;
	public static Transform FlameTrail => Instance.flameTrail.transform;
	public static Transform AreaOfEffect => Instance.areaOfEffect.transform;
	public static Transform MuzzleFlash => Instance.muzzleFlash.transform;
	public static Transform Charge => Instance.charge.transform;
	public static Transform Ring => Instance.ring.transform;
	public static Transform Sparks => Instance.sparks.transform;
	public static Transform Glow => Instance.glow.transform;
	public static Transform Bulletcasing => Instance.bulletcasing.transform;
	public static Transform WeaponGlow => Instance.weaponGlow.transform;
	public static Transform KeyGlow => Instance.keyGlow.transform;
	public static Transform UpgradeGlow => Instance.upgradeGlow.transform;

	public static Transform Blade => Instance.blade.transform;
	/// <summary>
	/// Returns the Beam component itself rather than its Transform, as MissileFlare, Pulse and
	/// Fireball do below. These pass the field through unchanged, so an unassigned one comes back
	/// as a missing reference instead of throwing.
	/// </summary>
	public static Beam Beam => Instance.beam;
	/// <summary>
	/// The property is named WRay while its field is named ray.
	/// </summary>
	public static Transform WRay => Instance.ray.transform;
	public static Transform Fire => Instance.fire.transform;
	public static Transform DroneModel => Instance.droneModel.transform;
	public static Transform Buff => Instance.buff.transform;
	public static Transform HBuff => Instance.hBuff.transform;

	public static Transform Decal => Instance.decal.transform;
	public static Transform Overload => Instance.overload.transform;
	public static Transform Convert => Instance.convert.transform;
	public static Transform Jump => Instance.jump.transform;
	public static Transform Alert => Instance.alert.transform;

	public static FXMissileFlare MissileFlare => Instance.missileFlare;
	public static FXPulse Pulse => Instance.pulse;
	public static FXFireball Fireball => Instance.fireball;
}
