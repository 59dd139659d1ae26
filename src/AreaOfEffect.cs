/*
 * Spawns a pooled blast on the ground plane and plays its effects once. Each physics step after
 * that, it refreshes the weapon packet with the remaining lifetime, passes the packet radius to an
 * AI danger marker and deals splash damage on a timer. It despawns when its lifetime runs out.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class AreaOfEffect : Entity
{
	private AreaOfEffectData areaOfEffectData;
	private WeaponPacket weaponPacket;
	private float damageTimer;
	private float lifetime;
	private AIDanger aiDanger;

	/// <summary>
	/// The radius is zero at spawn and grows to the full modified radius at expiry, because
	/// lifetime counts down; e.g. radius 4, modifier 0.5, half elapsed gives 4 × 1.5 × 0.5 = 3.
	/// </summary>
	public float DamageRadius { get { return weaponPacket.Radius * (1 + weaponPacket.WeaponModifier.radius) * (1 - (lifetime / areaOfEffectData.lifetime.value)); } }

	private void Awake()
	{
		aiDanger = gameObject.AddComponent<AIDanger>();
	}

	public static AreaOfEffect Create(AreaOfEffectData ad, WeaponPacket wp, Vector3 pos)
	{
		// Flattens the spawn point to y = 0; pos is a struct copy, so the caller's vector is
		// unchanged.
		pos.Set(pos.x, 0, pos.z);
		var aoe = PoolHelper.Get(PoolHelper.Types.Entities).Spawn(PooledAssets.AreaOfEffect, pos, Quaternion.identity).GetComponent<AreaOfEffect>();
		aoe.Init(ad, wp);
		return aoe;
	}

	private void Init(AreaOfEffectData ad, WeaponPacket wp)
	{
		areaOfEffectData = ad;
		weaponPacket = wp;
		lifetime = areaOfEffectData.lifetime.value;
		weaponPacket.Update(areaOfEffectData, lifetime);

		float radius = ad.radius.value * (1 + weaponPacket.WeaponModifier.radius);
		Color color = wp.AI ? ad.enemyColor.Color : ad.playerColor.Color;
		FXShockwave.Create(transform.position, radius * 2, ad.lifetime.value, color);
		Blast.Create(transform.position, 0, radius, ad.lifetime.value, color);
		DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(ad.hitSound.value, transform);

		if (ad.screenshake)
		{
			ScreenShaker.DoShake(transform.position, new ScreenShakeParams(30, lifetime, ad.screenshake.value));
		}
	}

	private void Update()
	{
		if (GameManager.IsPaused) { return; }

		if (lifetime <= 0)
		{
			Despawn();
		}
		else
		{
			lifetime -= Time.deltaTime;
		}
	}

	private void FixedUpdate()
	{
		if (GameManager.IsPaused) { return; }
		weaponPacket.Update(areaOfEffectData, lifetime);
		aiDanger.Radius = weaponPacket.Radius;
		Damage();
    }

	private void Damage()
	{
		if (damageTimer > 0)
		{
			damageTimer -= Time.deltaTime;
			return;
		}
		// A tick happens once the timer is no longer above zero; with a 0.02 s physics step, a
		// reset to 0.05 gives a hit every fourth step.
		damageTimer = 0.05f;
		Weapon.SplashDamage(transform.position, weaponPacket, 0.05f);
	}

	protected override void OnDespawned()
	{
		base.OnDespawned();
		// Reset so that a reused instance damages on its first step.
		damageTimer = 0;
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, areaOfEffectData.radius.value);
	}
}
