/*
 * Spawns pooled debris pieces, counts down their lifetimes, and pushes them away from blasts. The
 * three static spawners take pieces from the large or small debris pool and call Init to pick a
 * mesh, scale, mass and lifetime, then set their motion. The useCollision flag passed to Init sets
 * both the lifetime and collider.enabled, and Despawn picks the return pool from collider.enabled,
 * so that flag must match the pool the piece came from. OnDespawned resets motion and spawns an
 * explosion for heavy pieces that collide.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public class Debris : MonoBehaviour {
	public enum Types {
		Metal,
		Ice
	}

	[SerializeField]
	List<MeshData> models = new List<MeshData> ();
	[SerializeField]
	List<MeshData> ice = new List<MeshData> ();
	Rigidbody rigidbody;
	FXFlameTrail flameTrail;
	Vector3 rotationDir;
	BoxCollider collider;
	Model model;
	[SerializeField]
	PhysicMaterial physicsMaterial;

	const float collisionRadius = 0.1f;
	const float minExplodeMass = 2f;
	const float trailLifetime = 0.1f;

	float lifetime;

	public static void SpawnDebris (float count, float size, Vector3 pos, float speed, bool useTrail, Vector3 forceDir, Vector3 sourceVelocity)
	{
		// The count is randomized and then clamped to at least 1. Because the loop compares an int
		// with a float, a count of 2.3 spawns 3 pieces and a count of 0 still spawns one.
		count *= RndHelper.Mod (0.25f);
		count = Mathf.Max (count, 1);

		for (int i = 0; i < count; i++) {
			// All pieces spawn at pos; spawnPt is only the point where the force is applied, so an
			// off-centre push also adds spin.
			Vector3 spawnPt = pos + UnityEngine.Random.insideUnitSphere * size / 2;
			Debris d = PoolHelper.Get (PoolHelper.Types.DebrisLarge).Spawn (Singleton<SharedAssets>.Instance.fx.debris.transform, pos, UnityEngine.Random.rotation).GetComponent<Debris> ();			
			float realSize = size * RndHelper.Mod (0.33f);
			d.Init (realSize, useTrail, true);

			float decay = RndHelper.Mod (0.2f);
			Vector3 force = Vector3.zero;
			// speed is reassigned here, so each piece's speed carries the decay factors of every
			// earlier piece as well as its own.
			speed *= decay;
			// With a zero forceDir, pieces scatter in every direction; otherwise each one leaves
			// within ±45° of pitch and yaw around the normalized direction.
			if (forceDir == Vector3.zero) {
				force = UnityEngine.Random.onUnitSphere * speed;
			} else {
				forceDir = forceDir.normalized;
				force = Quaternion.Euler (UnityEngine.Random.Range (-45, 45), UnityEngine.Random.Range (-45, 45), 0) * forceDir * speed;
			}
			// VelocityChange ignores mass, so heavy and light pieces get the same change in speed
			// from the same force.
			d.rigidbody.AddForceAtPosition (force, spawnPt, ForceMode.VelocityChange);
			d.rigidbody.angularVelocity *= 2;
			// Each piece inherits the source's velocity, turned up to 15° on each axis and scaled
			// by the same decay factor.
			d.rigidbody.velocity += Quaternion.Euler (UnityEngine.Random.Range (-15f, 15f), UnityEngine.Random.Range (-15f, 15f), UnityEngine.Random.Range (-15f, 15f)) * sourceVelocity * decay;
		}
	}

	/// <summary>
	/// Works like SpawnDebris but uses the ice meshes, never adds a flame trail, and multiplies the
	/// spin by 5 instead of 2.
	/// </summary>
	public static void SpawnIceDebris (float count, float size, Vector3 pos, float speed, Vector3 forceDir, Vector3 sourceVelocity)
	{
		count *= RndHelper.Mod (0.25f);
		count = Mathf.Max (count, 1);

		for (int i = 0; i < count; i++) {
			Vector3 spawnPt = pos + UnityEngine.Random.insideUnitSphere * size / 2;
			Debris d = PoolHelper.Get (PoolHelper.Types.DebrisLarge).Spawn (Singleton<SharedAssets>.Instance.fx.debris.transform, pos, UnityEngine.Random.rotation).GetComponent<Debris> ();			
			float realSize = size * RndHelper.Mod (0.33f);
			d.Init (realSize, false, true, Types.Ice);

			float decay = RndHelper.Mod (0.2f);
			Vector3 force = Vector3.zero;
			speed *= decay;
			if (forceDir == Vector3.zero) {
				force = UnityEngine.Random.onUnitSphere * speed;
			} else {
				forceDir = forceDir.normalized;
				force = Quaternion.Euler (UnityEngine.Random.Range (-45, 45), UnityEngine.Random.Range (-45, 45), 0) * forceDir * speed;
			}
			d.rigidbody.AddForceAtPosition (force, spawnPt, ForceMode.VelocityChange);
			d.rigidbody.angularVelocity *= 5;
			d.rigidbody.velocity += Quaternion.Euler (UnityEngine.Random.Range (-15f, 15f), UnityEngine.Random.Range (-15f, 15f), UnityEngine.Random.Range (-15f, 15f)) * sourceVelocity * decay;
		}
	}

	/// <summary>
	/// Micro debris comes from the small pool with collision off, so each piece lasts 1.5 s and
	/// uses the given size without random scaling.
	/// </summary>
	public static void SpawnMicroDebris (float count, float size, Vector3 pos, Vector3 forceDir, Vector3 parentVelocity)
	{
		count *= UnityEngine.Random.Range (0.75f, 1.25f);
		count = Mathf.Max (count, 1);

		for (int i = 0; i < count; i++) {
			Debris d = PoolHelper.Get (PoolHelper.Types.DebrisSmall).Spawn (Singleton<SharedAssets>.Instance.fx.debris.transform, pos, UnityEngine.Random.rotation).GetComponent<Debris> ();
			// Velocity is set directly rather than applied as a force. For example, a forceDir of
			// (0, 2, 0) gets a random offset of length about 0.67 plus the parent's velocity.
			Vector3 velocity = forceDir + UnityEngine.Random.onUnitSphere / 1.5f + parentVelocity;
			d.rigidbody.velocity = velocity;
			d.rigidbody.angularVelocity = MathHelper.VelocityToTorque (velocity);
			d.Init (size, false, false);
		}
	}

	void Awake ()
	{
		this.gameObject.layer = Layers.DEBRIS;
		rigidbody = gameObject.AddComponent<Rigidbody> ();
		rigidbody.useGravity = true;
		rigidbody.drag = 0;
		rigidbody.angularDrag = 0;
		rigidbody.solverIterations = 1;
		rigidbody.solverVelocityIterations = 1;

		collider = gameObject.AddComponent<BoxCollider> ();
		// The 0.1 cube is in local space, so after Init scales the transform by size the effective
		// box is 0.1 × size.
		collider.size = Vector3.one * collisionRadius;
		collider.sharedMaterial = physicsMaterial;
	}

	void Update ()
	{
		// A lifetime of zero means no countdown is running; OnDespawned sets it to zero, which
		// stops the timer on pooled pieces.
		if (lifetime > 0) {
			lifetime -= Time.deltaTime;
			if (lifetime <= 0) {
				Despawn ();
			}
		}
	}

	public void Despawn ()
	{
		// Colliding pieces belong to the large pool and non-colliding ones to the small pool,
		// matching what the spawners pass to Init.
		SpawnPool spawnPool = collider.enabled ? PoolHelper.Get (PoolHelper.Types.DebrisLarge) : PoolHelper.Get (PoolHelper.Types.DebrisSmall);
		spawnPool.Despawn (transform);
	}

	void OnDespawned ()
	{
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		lifetime = 0;

		model.Despawn ();
		model = null;

		if (flameTrail) {
			flameTrail.Detach ();
			flameTrail = null;
		}

		// Mass is max(1, size), so only colliding pieces of size 2 or more explode. For example,
		// size 3 gives mass 3 and an explosion argument of 1.5.
		if (collider.enabled && rigidbody.mass >= minExplodeMass) {
			FXExplosion.CreateSlow (transform.position, Vector3.zero, null, rigidbody.mass / 2.0f);
		}
	}

	private void Init (float size, bool useTrail, bool useCollision, Types type = Types.Metal)
	{
		List<MeshData> meshTypes = null;

		switch (type) {
			case Types.Metal:
				meshTypes = models;
				break;
			
			case Types.Ice:
				meshTypes = ice;
				break;
		}

		// The mesh list follows the type, which defaults to Metal when no type is given.
		model = Model.Create (meshTypes.GetRandomElement (), transform.position, transform.rotation, transform, Layers.DEBRIS);
		transform.localScale = Vector3.one * size;
		rigidbody.mass = Mathf.Max (1, size);
		if (useTrail) {
			flameTrail = FXFlameTrail.Create (transform.position, transform, size, trailLifetime * RndHelper.Mod (0.5f));
		}
		collider.enabled = useCollision;
		// Colliding pieces live 8 s and micro pieces 1.5 s before Update despawns them.
		lifetime = useCollision ? 8f : 1.5f;
		rotationDir = UnityEngine.Random.onUnitSphere;
	}
	/// <summary>
	/// Gives every debris collider inside the radius an impulse away from pos. The impulse falls
	/// off with squared distance: at half the radius the factor is 1 − 0.25 = 0.75 of force, and at
	/// the edge it reaches zero.
	/// </summary>
	public static void PushDebris (Vector3 pos, float radius, float force)
	{
		float sqrRadius = radius * radius;
		Collider[] buffer = PhysicsHelper.cBuffers [0];
		// This uses the shared buffer cBuffers[0], so overlaps beyond the buffer's length are not
		// returned and get no push.
		int hits = Physics.OverlapSphereNonAlloc (pos, radius, buffer, Layers.DEBRIS_FILTER);
		for (int i = 0; i < hits; i++) {
			Collider c = buffer [i];
			Rigidbody rb = c.GetComponent<Rigidbody> ();
			Vector3 delta = c.transform.position - pos;
			float distForce = (1f - delta.sqrMagnitude / sqrRadius) * force;
			rb.AddForce (delta.normalized * distForce, ForceMode.Impulse);
		}
	}
}
