/*
 * Teleporter that sends colliding ships and projectiles to a fixed destination. Awake creates the
 * padlock and a sphere collider and marks the portal's area as unwalkable in the A* graph. Init
 * then sets the destination and tint and places a copy of the platform at the destination. The
 * padlock's first Lock and last Unlock switch the portal off and on through SetState. While the
 * portal is unlocked, Update runs a cooldown that switches it back on and otherwise bobs the
 * effect.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Pathfinding;

public class Portal : MonoBehaviour
{
	[SerializeField]
	ParticleSystem teleportFx;
	ParticleSystem[] particles;
	[SerializeField]
	GameObject platform;

	Vector3 destination;
	SphereCollider collider;
	float cooldownTimer;
	static float cooldownDelay = 2f;
	Light light;

	/// <summary>
	/// Active means the collider is enabled; SetState is the only code here that toggles it.
	/// </summary>
	public bool IsActive { get { return collider.enabled; } }
	public Padlock Padlock { get; private set; }

	void OnLocked()
	{
		SetState(false);
	}

	void OnUnlocked()
	{
		SetState(true);
	}

	// Flow
	void Awake()
	{
		Padlock = new Padlock(OnLocked, OnUnlocked);
		collider = gameObject.AddComponent<SphereCollider>();
		collider.radius = 0.5f;
		light = GetComponent<Light>();

		gameObject.layer = LayerHelper.portal;
		RScenery.UpdateMaterial(platform, Composer.Level.environment.roomEnv);
		particles = teleportFx.GetComponentsInChildren<ParticleSystem>();

		// Marks a cube one LevelScale wide around the portal as unwalkable, so paths route around
		// it.
		GraphUpdateObject guo = new GraphUpdateObject();
		guo.bounds = new Bounds(transform.position, Vector3.one * LevelGenerator.Instance.LevelScale);
		guo.modifyWalkability = true;
		guo.setWalkability = false;
		AstarPath.active.UpdateGraphs(guo);
	}

	public void Init(Vector3 destination, Color color)
	{
		this.destination = destination;

		var mr = platform.GetComponent<MeshRenderer>();
		// Reading .material gives this renderer its own material instance, so the tint changes
		// only this portal.
		mr.material.SetColor("_EmissionColor", color);

		foreach (var particle in particles)
		{
			var main = particle.main;
			main.startColor = color;
		}

		light.color = color;

		var mat = teleportFx.GetComponent<MeshRenderer>().material;
		mat.SetColor("_EmissionColor", color * 12);
		mat.SetColor("_RimColor", color * 4);

		// The destination platform sits at floor height below the destination and is parented to
		// the room nearest to it.
		var position = new Vector3(destination.x, LevelGenerator.Instance.FloorHeight, destination.z);
		var room = Room.GetNearest(destination);
		var sibling = Instantiate(platform, position, Quaternion.identity, room.transform);
		// Copying the original's world scale into localScale keeps the copy the same size when the
		// room transform is unscaled.
		sibling.transform.localScale = platform.transform.lossyScale;
	}

	void Update()
	{
		// While the portal is locked, the cooldown does not count down and the effect does not
		// bob.
		if (Padlock.IsLocked) return;

		// Timer
		if (cooldownTimer > 0)
		{
			// No bobbing happens during the cooldown; once the timer reaches zero, the portal is
			// switched back on.
			cooldownTimer -= Time.deltaTime;

			if (cooldownTimer <= 0)
			{
				SetState(true);
			}
			return;
		}

		// Bop
		var val = Mathf.Sin(Time.time * 2);
		// sin(2t) stays within [-1, 1], so the effect moves ±0.125 local units vertically,
		// repeating every π seconds.
		teleportFx.transform.localPosition = (Vector3.up * val) * 0.125f;
	}

	void SetState(bool isActive)
	{
		// Stops tweens tied to this GameObject before the new state starts its own.
		LeanTween.cancel(gameObject);

		if (isActive)
		{
			FXFlash.Create(transform.position, Vector3.up, null, 8, new Color(0.25f, 0.1f, 1));
			LeanTween.scale(teleportFx.gameObject, Vector3.one, 0.5f);
			collider.enabled = true;
			light.enabled = true;

			foreach (var particle in particles)
			{
				particle.Play();
			}
		}
		else
		{
			LeanTween.scale(teleportFx.gameObject, Vector3.zero, 0.5f);
			collider.enabled = false;
			light.enabled = false;

			foreach (var particle in particles)
			{
				particle.Stop();
			}
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.layer == LayerHelper.ship)
		{
			var ship = collision.collider.GetComponent<Ship>();

			// Dead ships pass through without teleporting. Live ships get flashes at both ends and
			// are moved by OnEnteredPortal.
			if (ship.State != Ship.StateTypes.Dead)
			{
				DoTeleportFX(ship.transform.position, ship.CollisionRadius, ship.ShipColors.fx.Color);
				DoTeleportFX(destination, ship.CollisionRadius, ship.ShipColors.fx.Color);

				ship.OnEnteredPortal(destination);

				// A human ship hears only the exit sound, while other ships play it at both the
				// entrance and the exit.
				if (ship.ShipClass == ShipClasses.Human)
				{
					MasterAudio.PlaySound3DAtVector3AndForget("Portal Enter", destination);
				}
				else
				{
					MasterAudio.PlaySound3DAtVector3AndForget("Portal Enter", transform.position);
					MasterAudio.PlaySound3DAtVector3AndForget("Portal Enter", destination);
				}
			}
		} 
		else if (collision.gameObject.layer == LayerHelper.projectile) // Projectile
		{
			var proj = collision.collider.GetComponent<Projectile>();

			DoTeleportFX(proj.transform.position, 0.25f, proj.Color);
			DoTeleportFX(destination, 0.25f, proj.Color);

			// Projectiles are moved directly, and their sounds play at 0.5 volume at both ends.
			proj.transform.position = destination;

			MasterAudio.PlaySound3DAtVector3AndForget("Portal Enter", transform.position, 0.5f);
			MasterAudio.PlaySound3DAtVector3AndForget("Portal Enter", destination, 0.5f);
		}
	}

	void DoTeleportFX(Vector3 pos, float radius, Color color)
	{
		// The flash grows with radius: a ship radius of 1 gives 16, and a projectile's 0.25 gives
		// 10.
		FXFlash.Create(pos, Vector3.up, null, (1 + radius) * 8, color);
		LightFX.Create(pos, new LightFX.Params(0.5f, 8, 8), color);
		// The shockwave is placed at the portal itself whatever pos is, so both calls per teleport
		// spawn one here.
		FXShockwave.Create(transform.position, 24, 0.75f, color / 4);
	}
}
