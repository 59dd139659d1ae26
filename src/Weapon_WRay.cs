/*
 * An instant hit-scan ray spawned from the entity pool. Create places it and Init sets its line
 * width from the ray data and fx level, then fires once. Fire first checks colliders at the
 * muzzle. If none of them stopped the shot, it raycasts along the flattened forward direction,
 * sorts the hits by distance and damages hittables in order until level geometry or a
 * non-penetrating hit stops it, applying splash damage at each impact. Update narrows the line and
 * despawns the ray when its lifetime ends, and OnDespawned empties and hides the line.
 */
using UnityEngine;
using System.Collections.Generic;

public class WRay : Entity
{
	private WeaponData weaponData;
	private WeaponPacket weaponPacket;
	
	private float fxLevel;
	/// <summary>The light source color</summary>
	private Color color;
	private Vector3 origin;
	private Vector3 endPos;
	private float lifetime;
	private float widthDecay;
	/// <summary>
	/// Shared by all rays so hits can be sorted without allocating a new list per shot.
	/// </summary>
	private static List<RaycastHit> hitBuffer = new List<RaycastHit>(64);
	
	private LineRenderer lineRenderer;
	/// <summary>
	/// Start and end points of the drawn line.
	/// </summary>
	private Vector3[] beamPositions = new Vector3[2];
	
	
	
	#region Static Methods
		public static WRay Create(Vector3 pos, Vector3 dir, WeaponData weaponData, WeaponPacket weaponPacket, float fxLevel, Material fxMaterial, Color color, int index)
		{
			Quaternion rot = Quaternion.LookRotation(dir);
			Transform t = PoolHelper.Get(PoolHelper.Types.Entities).Spawn(PooledAssets.WRay, pos, rot) as Transform;
			WRay wr = t.GetComponent<WRay>();
			wr.Init(weaponData, weaponPacket, fxLevel, fxMaterial, color, index);
			return wr;
		}
	#endregion
	
	
	private void Awake()
	{
		lineRenderer = gameObject.AddComponent<LineRenderer>();
		lineRenderer.numCapVertices = 6;
	}
	
	private void Init(WeaponData weaponData, WeaponPacket weaponPacket, float fxLevel, Material fxMaterial, Color color, int index)
	{
		this.weaponData = weaponData;
		this.weaponPacket = weaponPacket;
		this.fxLevel = fxLevel;
		this.color = color;
		
		origin = transform.localPosition;
		lifetime = weaponData.rayData.lifetime;
		lineRenderer.sharedMaterial = fxMaterial;
		// Each fx level widens the line by 10%. For example, width 0.2 at fxLevel 2 gives 0.24.
		float width = weaponData.rayData.width * (1f + fxLevel * 0.1f);
		lineRenderer.startWidth = width;
		lineRenderer.endWidth = width;
		lineRenderer.positionCount = 2;
		beamPositions[0] = transform.position;
		// The line loses 90% of its width over the lifetime and ends at 10%. For example, 0.24
		// over 0.2 seconds shrinks by 1.08 per second.
		widthDecay = width * 0.9f / lifetime;
		
		// Fires immediately. All damage happens at spawn, and afterwards the ray only fades.
		Fire();
	}
	
	private void Update()
	{
		lineRenderer.startWidth -= widthDecay * Time.deltaTime;
		lineRenderer.endWidth -= widthDecay * Time.deltaTime;
		
		lifetime -= Time.deltaTime;
		if (lifetime <= 0f) Despawn();
	}
	
	private void Fire()
	{
		// The range modifier is a fraction added on top. For example, range 20 with +0.25 gives
		// 25.
		float range = weaponData.range.value * (1f + weaponPacket.WeaponModifier.range);
		bool hit = false;
		// Flattened onto the horizontal plane so the ray stays level.
		Vector3 dir = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
		// Layer mask shared by both collision passes.
		int mask = 8389376;
		
		
		// Check special collision objects (I.E. Shields/Ships)
		int count = Projectile.CollisionCast(transform.position, 0f, PhysicsHelper.cBuffers[0], mask);
		
		// First pass: colliders CollisionCast reports at the muzzle position, checked before any
		// ray is cast.
		for (int i = 0; i < count; i++)
		{
			Collider col = PhysicsHelper.cBuffers[0][i];
			if (false == Projectile.CanHit(null, col, weaponPacket, false))
				continue;
			
			// A hit in this pass ends the line at the muzzle itself.
			beamPositions[1] = transform.position;
			int layer = col.transform.gameObject.layer;
			
			// Level geometry always stops the ray, even when penetrate is set.
			if (layer == LayerHelper.level)
			{
				// Damage any targets within secondary radius
				Weapon.SplashDamage(transform.position, weaponPacket, WeaponData.splashFactor);
				
				// Shield FX
				Projectile.DoImpactFX(weaponData.impactData, color, -1f, transform.position, dir, layer);
				Projectile.ImpactLighting(transform.position, -dir);
				
				hit = true;
				
				break;
				
			}
			else
			{
				// Damage any targets within secondary radius
				Weapon.SplashDamage(transform.position, weaponPacket, WeaponData.splashFactor);
				
				IHittable hittable = col.transform.GetComponent<IHittable>();
				ImpactPacket impactPacket = new ImpactPacket(transform.position, dir, -dir, layer, col.transform.position, WeaponData.rayImpactSpeed);
				hittable.ReceiveDamage(weaponPacket, impactPacket);
				
				// Penetrating weapons keep damaging further colliders; others stop at the first
				// one.
				if (!weaponData.damageFlags.penetrate)
				{
					hit = true;
					break;
				}
			}
		}
		
		
		// The raycast pass and the line drawing run only when the first pass stopped nothing.
		if (!hit)
		{			
			Ray ray = new Ray(transform.position, dir);
			int count2 = Physics.RaycastNonAlloc(ray, PhysicsHelper.hBuffers[0], range, mask);
			
			hitBuffer.Clear();
			for (int i = 0; i < count2; i++)
			{
				hitBuffer.Add(PhysicsHelper.hBuffers[0][i]);
			}
			// RaycastNonAlloc does not order its results, so hits are sorted nearest first and
			// damage is applied front to back.
			hitBuffer.Sort(RaycastHitComparison);
			
			// Check all intersections
			foreach (RaycastHit hit2 in hitBuffer)
			{
				// The line end follows each hit in turn, so when something stops the ray the line
				// ends there.
				beamPositions[1] = hit2.point;
				
				if (hit2.transform.gameObject.layer == LayerHelper.level)
				{
					// Damage any targets within secondary radius
					Weapon.SplashDamage(hit2.point, weaponPacket, WeaponData.splashFactor);
					
					// Impact FX
					Projectile.DoImpactFX(weaponData.impactData, color, -1f, hit2.point, hit2.normal, hit2.transform.gameObject.layer);
					Projectile.ImpactLighting(hit2.point, -dir);
					
					hit = true;
					break;
				}
				else if (Projectile.CanHit(null, hit2.collider, weaponPacket, false))
				{
					// Damage any targets within secondary radius
					Weapon.SplashDamage(hit2.point, weaponPacket, WeaponData.splashFactor);
					
					IHittable hittable = hit2.transform.GetComponent<IHittable>();
					ImpactPacket impactPacket = new ImpactPacket(hit2.point, transform.forward, hit2.normal, hit2.transform.gameObject.layer, hit2.transform.position, WeaponData.rayImpactSpeed);
					hittable.ReceiveDamage(weaponPacket, impactPacket);
					
					if (!weaponData.damageFlags.penetrate)
					{
						hit = true;
						break;
					}
				}
			}
			
			// With nothing stopping it, the line runs the full range, for example 25 units ahead.
			if (!hit)
				beamPositions[1] = transform.position + dir * range;
			
			lineRenderer.SetPositions(beamPositions);
			lineRenderer.enabled = true;
		}
	}
	
	/// <summary>
	/// Ascending by distance, nearest hit first.
	/// </summary>
	private int RaycastHitComparison(RaycastHit a, RaycastHit b)
	{
		return a.distance.CompareTo(b.distance);
	}
	
	protected override void OnDespawned()
	{
		base.OnDespawned();
		
		// Clears the line so a reused pooled ray shows nothing until it fires again.
		lineRenderer.positionCount = 0;
		lineRenderer.enabled = false;
		// Detaches from any parent before returning to the pool.
		transform.parent = null;
	}
}

/// <summary>
/// Data read by WRay: width is the base line width and lifetime is the number of seconds until the
/// ray despawns.
/// </summary>
[CreateAssetMenu]
public class WRayData : ScriptableObject
{
	public Material material;
	public float width;
	public float lifetime;
}
