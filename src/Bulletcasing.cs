/*
 * Spawns pooled shell casings that fly out in a given direction, pauses their physics while the
 * game is paused, and plays a sound on each impact. Awake adds the collider and rigidbody once per
 * pooled object. Create takes an instance from the casing pool and calls Init, which builds the
 * model and sizes the collider and mass from its bounds. OnDespawned returns the model and clears
 * the saved motion so that a reused casing starts at rest.
 */
using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

public class Bulletcasing : MonoBehaviour {
	const PoolHelper.Types pool = PoolHelper.Types.Bulletcasing;
	Vector3 lastVel;
	Vector3 lastTorque;
	bool pausedSleep;
	Rigidbody rigidbody;
	BoxCollider collider;
	Model model;
	BulletcasingData data;
	[SerializeField]
	PhysicMaterial physicsMaterial;

	void Awake ()
	{
		this.gameObject.layer = LayerHelper.debris;
		collider = this.gameObject.AddComponent<BoxCollider> ();
		collider.sharedMaterial = physicsMaterial;
		rigidbody = this.gameObject.AddComponent<Rigidbody> ();
		// One solver iteration for position and one for velocity keeps contact solving for each
		// casing to the minimum.
		rigidbody.solverIterations = 1;
		rigidbody.solverVelocityIterations = 1;
		rigidbody.drag = 0;
		rigidbody.angularDrag = 0.0f;
	}

	public static Bulletcasing Create (Vector3 pos, Vector3 dir, BulletcasingData data)
	{
		SpawnPool pool = PoolHelper.Get (PoolHelper.Types.Bulletcasing);
		Bulletcasing b = pool.Spawn (PooledAssets.Bulletcasing, pos, Quaternion.identity).GetComponent<Bulletcasing> ();
		b.Init (dir, data);

		return b;
	}

	private void Init (Vector3 dir, BulletcasingData data)
	{
		this.data = data;

		model = Model.Create (data.meshData, transform.position, transform.rotation, transform, 12);
		collider.size = model.LocalBounds.size;
		// Mass is the half-diagonal of the model's bounds, so extents of (0.1, 0.1, 0.3) give a
		// mass of about 0.33.
		rigidbody.mass = model.LocalBounds.extents.magnitude;

		// The shared ejection speed of 6 is scaled by RndHelper.Mod (0.1f), and the result becomes
		// both the launch velocity and, through VelocityToTorque, the spin.
		Vector3 velocity = dir * BulletcasingData.ejectionSpeed * RndHelper.Mod (0.1f);
		rigidbody.velocity = velocity;
		rigidbody.angularVelocity = MathHelper.VelocityToTorque (velocity);
	}

	void Update ()
	{
		if (GameManager.IsPaused) {
			// The sleep check makes the capture run only once per pause; later paused frames find
			// the body asleep and leave lastVel intact.
			if (!rigidbody.IsSleeping ()) {
				lastVel = rigidbody.velocity;
				lastTorque = rigidbody.angularVelocity;
				rigidbody.Sleep ();
				// This flag marks that the pause put the body to sleep, so that on resume only
				// these bodies are woken.
				pausedSleep = true;
			}
		} else {
			// Restores the velocity saved at pause time; a body that fell asleep by itself is left
			// to rest.
			if (pausedSleep) {
				pausedSleep = false;
				rigidbody.WakeUp ();
				rigidbody.velocity = lastVel;
				rigidbody.angularVelocity = lastTorque;
			}
		}
	}

	void OnDespawned ()
	{
		model.Despawn ();
		// Clearing the saved motion and the flag stops a pause captured before despawn from being
		// restored on the next spawn.
		lastTorque = lastVel = Vector3.zero;
		pausedSleep = false;
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
	}

	void OnCollisionEnter (Collision collision)
	{
		MasterAudio.PlaySound3DAtTransformAndForget (data.collisionSound.value, this.transform);
	}
}
