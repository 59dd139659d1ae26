/*
 * Renders a pooled, parented beam as a two-point line that extends from its origin at beamSpeed up
 * to the modified range and thins over its lifetime. Each physics step it first tests colliders
 * overlapping the origin, then raycasts along the horizontal forward direction. It moves the end
 * point to the first blocking hit and applies damage on a 0.0375 s tick, while penetrating beams
 * continue through non-level targets. Update only redraws, using the end point FixedUpdate last
 * set. The overlap and raycast buffers are static and shared, so their results are used within the
 * same step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Beam : Entity
{
	private WeaponData weaponData;
	private float fxLevel;
	private Color color;
	/// <summary>
	/// Stored in parent space so that the beam start follows a moving parent.
	/// </summary>
	private Vector3 origin;
	private Vector3 fxOrigin;
	private WeaponPacket weaponPacket;
	private Vector3 endPos;
	private float distance;
	private float damageTimer;
	private float lifetime;
	private float widthDecay;
	private float beamSpeed;
	private LineRenderer lineRenderer;
	/// <summary>
	/// Only the first two entries are drawn: start and end.
	/// </summary>
	private Vector3[] beamPositions = new Vector3[64];
	private FXGlow startGlow;
	private FXGlow endGlow;
	private static List<RaycastHit> hitBuffer = new List<RaycastHit>(64);

	protected override PoolHelper.Types Pool { get { return PoolHelper.Types.Beam; } }

	private Vector3 WorldOrigin { get { return transform.parent.TransformPoint(origin); } }
	private Vector3 FXOrigin { get { return transform.parent.TransformPoint(fxOrigin); } }

	public static Beam Create(Vector3 pos, Vector3 fxPos, Vector3 dir, Transform parent, WeaponData weaponData, WeaponPacket weaponPacket, float lifetime, float fxLevel, Material fxMaterial, Color color, int index)
	{
		var rot = Quaternion.LookRotation(dir);
		var pf = PooledAssets.Beam;
		var beam = PoolHelper.Get(pf.Pool).Spawn(pf.transform, pos, rot, parent).GetComponent<Beam>();
		beam.Init(fxPos, weaponData, weaponPacket, lifetime, fxLevel, fxMaterial, color, index);
		return beam;
	}

	private void Awake()
	{
		lineRenderer = gameObject.AddComponent<LineRenderer>();
		lineRenderer.numCapVertices = 6;
	}

	private void Init(Vector3 fxPos, WeaponData weaponData, WeaponPacket weaponPacket, float lifetime, float fxLevel, Material fxMaterial, Color color, int index)
	{
		this.weaponData = weaponData;
		this.weaponPacket = weaponPacket;
		this.fxLevel = fxLevel;
		this.color = color;
		origin = transform.localPosition;
		fxOrigin = fxPos;
		this.lifetime = lifetime;
		this.beamSpeed = weaponPacket.AI ? weaponData.aiSpeed.value : weaponData.speed.value;
		// Speed is spread over the lifetime: speed 30, modifier 0.2 and lifetime 0.5 give 72 units
		// per second.
		this.beamSpeed *= (1 + weaponPacket.WeaponModifier.projectileMoveSpeed) / lifetime;

		lineRenderer.sharedMaterial = fxMaterial;
		float width = weaponData.beamData.width * (1 + (0.1f * fxLevel));
		lineRenderer.startWidth = width;
		lineRenderer.endWidth = width;
		lineRenderer.positionCount = 2;

		// Removes 75% of the width across the lifetime, ending at a quarter width; width 1 with
		// lifetime 0.5 loses 1.5 per second.
		widthDecay = width * 0.75f / lifetime;
		beamPositions[0] = FXOrigin;
		beamPositions[1] = FXOrigin;
		lineRenderer.enabled = true;

		// Only the first beam of a set gets a start glow, parented to it; the end glow is
		// unparented and moved to the end point each frame.
		if (index == 0)
		{
			startGlow = FXGlow.Create(WorldOrigin, transform, weaponData.beamData.endGlow, width * 2, color);
		}

		endGlow = FXGlow.Create(WorldOrigin, null, weaponData.beamData.endGlow, width * 2, color);
	}

	private void Update()
	{
		lineRenderer.startWidth -= widthDecay * Time.deltaTime;
		lineRenderer.endWidth -= widthDecay * Time.deltaTime;
		beamPositions[0] = WorldOrigin;
		lineRenderer.SetPositions(beamPositions);
		endGlow.transform.position = beamPositions[1];
	}

	private void FixedUpdate()
	{
		// Losing the parent despawns the beam first, since WorldOrigin needs the parent.
		if (!transform.parent)
		{
			Despawn();
			return;
		}

		var stopDist = weaponData.range.value * (1 + weaponPacket.WeaponModifier.range);

		if (distance < stopDist)
		{
			distance += beamSpeed * Time.deltaTime;
			distance = Mathf.Min(stopDist, distance);
		}

		bool damageTick = false;
		damageTimer -= Time.deltaTime;

		if (damageTimer <= 0)
		{
			damageTimer = 0.0375f;
			damageTick = true;
		}

		bool hitShield = false;
		// Projected onto the horizontal plane, so the beam stays level when the parent tilts.
		Vector3 dir = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
        int layerMask = LayerHelper.hittableMask;
		// A zero-radius cast at the origin catches targets the beam starts inside; these pin the
		// end point to the origin.
		int overlapCount = Projectile.CollisionCast(WorldOrigin, 0, PhysicsHelper.cBuffers[0], layerMask);

		for (int i = 0; i < overlapCount; i++)
		{
			var c = PhysicsHelper.cBuffers[0][i];

			if (Projectile.CanHit(null, c, weaponPacket, false))
			{
				beamPositions[1] = WorldOrigin;
				int lm = c.transform.gameObject.layer;

				// Level geometry always stops the beam. Splash, impact effects and lighting happen
				// only on damage ticks, but any IHittable on the level is hit every step.
				if (lm == LayerHelper.level)
				{
					if (damageTick)
					{
						Weapon.SplashDamage(WorldOrigin, weaponPacket, 0.009375f);
						Projectile.DoImpactFX(weaponData.impactData, color, -1, WorldOrigin, dir, lm);
						Projectile.ImpactLighting(WorldOrigin, -dir);
					}
				
					var hitT = c.transform.GetComponent<IHittable>();

					if (hitT != null)
					{
						var impactPacket = new ImpactPacket(WorldOrigin, dir, -dir, lm, c.transform.position, 10, 0.0375f);
						hitT.ReceiveDamage(weaponPacket, impactPacket);
					}

					hitShield = true;
					break;
				}
				else
				{
					var hitT = c.transform.GetComponent<IHittable>();

					if (damageTick)
					{
						var impactPacket = new ImpactPacket(WorldOrigin, dir, -dir, lm, c.transform.position, 10, 0.0375f);
						hitT.ReceiveDamage(weaponPacket, impactPacket);
					}

					// Without the penetrate flag the first target stops the beam; with it, later
					// overlaps are damaged too.
					if (!weaponData.damageFlags.penetrate)
					{
						hitShield = true;
						break;
					}
				}
			}
		}

		if (!hitShield)
		{
			var ray = new Ray(WorldOrigin, dir);
			int hitCount = Physics.RaycastNonAlloc(ray, PhysicsHelper.hBuffers[0], distance, layerMask);
			hitBuffer.Clear();

			for (int i = 0; i < hitCount; i++)
			{
				hitBuffer.Add(PhysicsHelper.hBuffers[0][i]);
			}

			// RaycastNonAlloc returns hits in no set order, so they are sorted nearest first
			// before choosing where the beam stops.
			hitBuffer.Sort(new Comparison<RaycastHit>(RaycastHitComparison));

			foreach (var hit in hitBuffer)
			{
				// Each hit moves the end point; if a penetrating beam passes every hit, the end is
				// reset to the full distance below.
				beamPositions[1] = hit.point;
				int lm = hit.transform.gameObject.layer;

				if (lm == LayerHelper.level)
				{
					if (damageTick)
					{
						Weapon.SplashDamage(hit.point, weaponPacket, 0.009375f);
						Projectile.DoImpactFX(weaponData.impactData, color, -1, hit.point, hit.normal, hit.transform.gameObject.layer);
						Projectile.ImpactLighting(hit.point, -dir);
					}

					var hitT = hit.transform.GetComponent<IHittable>();

					if (hitT != null)
					{
						var impactPacket = new ImpactPacket(hit.point, transform.forward, hit.normal, hit.transform.gameObject.layer, hit.transform.position, 10, 0.0375f);
						hitT.ReceiveDamage(weaponPacket, impactPacket);
					}

					hitShield = true;
					break;
				}
				else if (Projectile.CanHit(null, hit.collider, weaponPacket, false))
				{
					if (damageTick)
					{
						var hitT = hit.transform.GetComponent<IHittable>();
						var impactPacket = new ImpactPacket(hit.point, transform.forward, hit.normal, hit.transform.gameObject.layer, hit.transform.position, 10, 0.0375f);
						hitT.ReceiveDamage(weaponPacket, impactPacket);
						Weapon.SplashDamage(hit.point, weaponPacket, 0.009375f);
					}

					if (!weaponData.damageFlags.penetrate)
					{
						hitShield = true;
						break;
					}
				}
			}

			if (!hitShield)
			{
				beamPositions[1] = WorldOrigin + (dir * distance);
			}
		}

		// Lifetime runs on physics time here, while the width decays on frame time in Update.
		lifetime -= Time.deltaTime;

		if (lifetime <= 0)
		{
			Despawn();
		}
	}

	private int RaycastHitComparison(RaycastHit a, RaycastHit b)
	{
		return a.distance.CompareTo(b.distance);
	}

	protected override void OnDespawned()
	{
		base.OnDespawned();
		// Reset so that a reused beam restarts from zero length and damages on its first step.
		damageTimer = 0;
		distance = 0;
		lineRenderer.positionCount = 0;
		lineRenderer.enabled = false;
		if (startGlow)
		{
			startGlow.Despawn();
			startGlow = null;
		}
		if (endGlow)
		{
			endGlow.Despawn();
			endGlow = null;
		}
		transform.parent = null;
	}
}
