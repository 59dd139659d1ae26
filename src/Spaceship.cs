/*
 * Flies an object in straight lines across a circle around its start point. Each pass jumps to a
 * random point on the flat circle, faces the centre, and moves forward until it leaves the radius,
 * then picks a new start. The first pass begins at 70% of the radius.
 */
using UnityEngine;

public class Spaceship : MonoBehaviour
{
	[SerializeField]
	float radius;

	[SerializeField]
	float speed;

	float curSpeed;

	Vector3 origin;

	void Awake()
	{
		origin = transform.position;

		UpdateDestination(radius * 0.7f);
	}

	void UpdateDestination(float overrideRadius = -1f)
	{
		TrailRenderer trail = GetComponentInChildren<TrailRenderer>();

		trail.Clear();

		Vector3 rnd = Random.onUnitSphere;
		rnd.Set(rnd.x, 0f, rnd.z);

		rnd = overrideRadius > 0f ? rnd.normalized * (overrideRadius) : rnd.normalized * radius;

		transform.position = origin + rnd;
		transform.rotation = Quaternion.LookRotation(-rnd);

		curSpeed = speed * RndHelper.Mod(0.5f);
	}

	void Update()
	{
		transform.position += transform.forward * curSpeed * Time.deltaTime;

		if (Vector3.Distance(transform.position, origin) > radius)
		{
			UpdateDestination();
		}
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}
