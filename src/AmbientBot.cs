/*
 * Drives a wandering bot on a flat plane through its Rigidbody. Awake removes gravity and locks
 * the bot to yaw-only motion, and each physics step steers it toward a stored heading that sways
 * with a per-bot sine wave. The bot only thrusts when it roughly faces that heading. Just before
 * thrusting, a short forward raycast picks a new heading off any surface it hits and starts a
 * countdown; when the countdown ends, the heading gets a random yaw. Velocity and spin are damped
 * every step.
 */
using UnityEngine;
using System;

public class AmbientBot : MonoBehaviour
{
	private Rigidbody rb;
	/// <summary>
	/// Base heading the bot steers toward. CollisionRay replaces it on a hit, and a random yaw
	/// turns it when the timer runs out.
	/// </summary>
	private Quaternion lookRot;
	private SphereCollider collider;
	
	[SerializeField] private float moveSpeed;
	[SerializeField] private float turnSpeed;
	[SerializeField] private float moveDecel = 0.05f;
	[SerializeField] private float turnDecel = 0.05f;
	
	/// <summary>
	/// Seconds until the heading gets a random turn. Zero or below means no turn is pending.
	/// </summary>
	private float timer;
	/// <summary>
	/// Integer from 1 to 999, since the int overload of Random.Range excludes its top value. It
	/// offsets the sine phase so each bot's sway has its own phase.
	/// </summary>
	private float seed;
	
	private void Awake()
	{
		gameObject.layer = LayerHelper.dynamicLevel;
		
		rb = GetComponent<Rigidbody>();
		rb.useGravity = false;
		rb.interpolation = RigidbodyInterpolation.Interpolate;
		rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		
		collider = GetComponent<SphereCollider>();
		
		lookRot = transform.rotation;
		seed = UnityEngine.Random.Range(1, 1000);
	}
	
	private void FixedUpdate()
	{
		// Turn toward look rotation
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			
			if (timer <= 0f)
			{
				// Runs once, on the step where the timer crosses zero. The int Range gives a yaw
				// from -45 to 44 degrees.
				lookRot *= Quaternion.Euler(0f, UnityEngine.Random.Range(-45, 45), 0f);
			}
		}
		
		float sin = Mathf.Sin(Time.time * moveSpeed / 10f + seed);
		// Sways up to 15 degrees either side of lookRot. For example, sin = 0.5 adds 7.5 degrees.
		Vector3 lookDir = lookRot * Quaternion.Euler(0f, sin * 15f, 0f) * Vector3.forward;
		
		// A 5 degree dead zone stops torque once the bot is nearly aligned. The sign from
		// SignedAngle picks the turn direction.
		if (Vector3.Angle(transform.forward, lookDir) > 5f)
		{
			float angle = MathHelper.SignedAngle(transform.forward, lookDir);
			if (angle < 0f)
				rb.AddTorque(-Vector3.up * turnSpeed * Time.deltaTime, ForceMode.VelocityChange);
			else rb.AddTorque(Vector3.up * turnSpeed * Time.deltaTime, ForceMode.VelocityChange);
		}
		
		// Move toward look direction
		if (Vector3.Angle(transform.forward, lookDir) < 15f)
		{
			// Thrust is applied only within 15 degrees of the target direction, so the bot turns
			// before it moves. The raycast runs first so that a surface ahead can reset the
			// heading.
			CollisionRay();
			
			rb.AddForce(transform.forward * moveSpeed * Time.deltaTime, ForceMode.VelocityChange);
		}
		
		rb.velocity = MathHelper.Decelerate(rb.velocity, moveDecel, Time.deltaTime, 71f);
		rb.angularVelocity = MathHelper.Decelerate(rb.angularVelocity, turnDecel, Time.deltaTime, 71f);
	}
	
	private void CollisionRay()
	{
		RaycastHit hit;
		
		// Looks three collider radii ahead against a fixed layer mask.
		if (Physics.Raycast(transform.position, transform.forward, out hit, collider.radius * 3, 65822))
		{
			int randomAngle = UnityEngine.Random.Range(-90, 90);
			// The new heading is the hit normal swung by -90 to 89 degrees, then flattened to the
			// horizontal so LookRotation gets a yaw-only direction.
			Vector3 lookDir = Quaternion.Euler(0f, randomAngle, 0f) * hit.normal;
			lookDir = Vector3.ProjectOnPlane(lookDir, Vector3.up);
			lookRot = Quaternion.LookRotation(lookDir);
			
			// The int range gives a whole number of seconds from 3 to 7 before the next random
			// turn.
			timer = UnityEngine.Random.Range(3, 8);
		}
	}
	
	/// <summary>
	/// Editor view: the blue line is the current facing and the yellow line is the base heading.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(transform.position, transform.position + transform.forward);
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.position, transform.position + lookRot * Vector3.forward);
	}
}
