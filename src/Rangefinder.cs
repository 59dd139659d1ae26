using UnityEngine;
using PathologicalGames;

public class Rangefinder : MonoBehaviour
{
	Light light;

	LineRenderer ray;

	[SerializeField]
	Material rayMaterial;

	float range = 30f;
	float width = 0.075f;
	float lightIntensityBase = 1f;
	float lightIntensityMin = 0.25f;

	/// <summary>
	/// Spawns from the FX pool, so Init runs again on every reuse and reuses the Light and Ray
	/// children made on first use.
	/// </summary>
	public static Rangefinder Create(Vector3 pos, Transform parent, Color color)
	{
		Transform prefab = Singleton<SharedAssets>.Instance.fx.rangefinder.transform;

		Rangefinder rangefinder = PoolHelper.Get(PoolHelper.Types.FX)
											.Spawn(prefab, pos, Quaternion.identity)
											.GetComponent<Rangefinder>();
		// worldPositionStays is false, so pos is read as a local offset once parented.
		rangefinder.transform.SetParent(parent, false);

		rangefinder.Init(color);

		return rangefinder;
	}

	void Init(Color color)
	{
		// Set up Light
		if (light == null)
		{
			light = new GameObject("Light").AddComponent<Light>();
			light.gameObject.AddComponent<AlloyAreaLight>();
			light.transform.SetParent(transform, false);
			light.shadows = LightShadows.None;
		}
		light.color = color;

		// Set up Ray
		if (ray == null)
		{
			ray = new GameObject("Ray").AddComponent<LineRenderer>();
			ray.transform.SetParent(transform, false);
		}
		ray.SetPosition(0, Vector3.zero);
		ray.SetPosition(1, Vector3.forward * range);
		ray.material = rayMaterial;
		ray.startWidth = width;
		ray.endWidth = width;
		ray.useWorldSpace = false;
		ray.startColor = color;
		ray.endColor = Color.black;
	}

	void LateUpdate()
	{
		// Hits are sought on layers 8, 9 and 16; blockMask adds 1 to 4 but leaves out 9, so layer
		// 9 can be hit but never hides the beam.
		int layerMask = LayerHelper.levelMask | LayerHelper.shipMask | LayerHelper.dynamicLevelMask;
		int blockMask = (1 << 1) | (1 << 2) | (1 << 3) | (1 << 4) | (1 << 8) | (1 << 16);

		// First, do a basic overlap check in case we're clipped into something
		int numColliders = Physics.OverlapSphereNonAlloc(transform.position, 0.05f, PhysicsHelper.cBuffers[0], layerMask);

		for (int i = 0; i < numColliders; i++)
		{
			Collider collider = PhysicsHelper.cBuffers[0][i];

			// The parent's own collider is skipped so the ship never blocks its own beam.
			if (collider.transform != transform.parent)
			{
				// Hit collider (that's not me! :D)
				light.transform.position = transform.position;
				light.intensity = lightIntensityBase;
				ray.SetPosition(1, Vector3.zero);
				return;
			}
		}

		// Next, perform a raycast from the parent's position to this in case that found a collider that should 
		// be driven behind (e.g. a wall, I dunno)
		Vector3 checkDirection = transform.position - transform.parent.position;

		if (Physics.Raycast(transform.parent.position, checkDirection, checkDirection.magnitude, blockMask))
		{
			// Hit collider that should mask us out
			light.transform.position = transform.position;
			light.intensity = lightIntensityBase;
			ray.SetPosition(1, Vector3.zero);
			return;
		}

		// No immediate collisions, so let's cast out to the target
		RaycastHit hit;

		if (Physics.Raycast(transform.position, transform.forward, out hit, range, layerMask))
		{
			// Pulled back 0.1 units along the beam so the light is not inside the hit surface.
			light.transform.position = hit.point - (transform.forward / 10f);
			// Fades with distance, but never below 0.25; e.g. a hit at 15 of 30 gives 0.5.
			light.intensity = Mathf.Max((1f - (hit.distance / range)) * lightIntensityBase, lightIntensityMin);
			ray.SetPosition(1, Vector3.forward * hit.distance);
		}
		else
		{
			light.transform.position = transform.position + (transform.forward * range);
			light.intensity = lightIntensityMin;
			ray.SetPosition(1, Vector3.forward * range);
		}
	}

	public void Despawn()
	{
		// Unparented first so the pooled object does not stay under, or get destroyed with, the
		// ship.
		transform.parent = null;
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
	}
}
