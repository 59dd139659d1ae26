/*
 * Attaches a pooled fire effect, with a point light and an area light, to a ship. The light and
 * glow flicker while the ship is in the Dying state. Once the ship leaves that state, emission
 * stops and the light fades by lightIntensity per second. The effect returns to its pool once the
 * light is dark and the flame particles have died out, and OnDespawned then drops the ship and
 * unparents the effect.
 */
using UnityEngine;

public class FXFireball : MonoBehaviour
{
	const PoolHelper.Types pool = PoolHelper.Types.Fireball;

	// Config

	[SerializeField] ParticleSystem flames = default;
	[SerializeField] ParticleSystem glow = default;

	// Lights

	Light light;
	AlloyAreaLight areaLight;

	const float lightIntensity = 4f;

	// State

	Ship ship;
	float size;

	// Init

	void Awake ()
	{
		light = gameObject.AddComponent<Light>();
		areaLight = gameObject.AddComponent<AlloyAreaLight>();

		light.color = Colors.Blast.Color;
	}

	public static void Create (Ship ship)
	{
		FXFireball fireball = PooledAssets.Fireball;
		FXFireball fx = PoolHelper.Get(pool).Spawn(fireball.transform, ship.transform.position, Quaternion.identity, ship.transform).GetComponent<FXFireball>();

		fx.Init(ship);
	}

	void Init (Ship ship)
	{
		this.ship = ship;
		// The size has a floor of 0.5: a radius of 0.4 gives 0.5, and a radius of 4 gives 3.
		size = Mathf.Max(0.5f, ship.CollisionRadius * 0.75f);

		flames.transform.localScale = Vector3.one * size;
		glow.transform.localScale = Vector3.one * size;

		flames.Play();
		glow.Play();

		// The range is 4 plus 3 per unit of size; size 2 gives a range of 10.
		light.range = lightIntensity + size * 3f;

		areaLight.Radius = size * 0.25f;
	}

	void LateUpdate ()
	{
		if (ship.State == Ship.StateTypes.Dying)
		{
			float p = RndHelper.Mod(0.15f);

			light.intensity = lightIntensity * p;
			glow.transform.localScale = Vector3.one * size * p;
		}
		else
		{
			light.intensity = Mathf.MoveTowards(light.intensity, 0, lightIntensity * Time.deltaTime);

			if (flames.isPlaying)
				flames.Stop();

			if (glow.isPlaying)
				glow.Stop();

			if (light.intensity <= 0 && !flames.IsAlive())
				Despawn();
		}
	}

	// Despawn

	void Despawn ()
	{
		PoolHelper.Get(pool).Despawn(transform);
	}

	void OnDespawned ()
	{
		ship = null;
		transform.parent = null;
	}
}
