/*
 * Slows the attached rigidbody each physics step through MathHelper.Decelerate, with built-in drag
 * set to zero and interpolation turned on.
 */
using UnityEngine;

public class ExplosionPhysics : MonoBehaviour {
	Rigidbody rigidbody;
	float decel = 0.04f;

	void Awake ()
	{
		rigidbody = GetComponent<Rigidbody> ();
		rigidbody.drag = 0;
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
	}

	void FixedUpdate ()
	{
		rigidbody.velocity = MathHelper.Decelerate (rigidbody.velocity, decel, Time.fixedDeltaTime, 71f);
	}
}
