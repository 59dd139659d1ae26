/*
 * Drives a pooled engine effect made of a light, a glow flare and a particle trail that follow
 * whether the engine is active. Create spawns it from the FX pool, parents it, and stores its
 * color and size. LateUpdate creates the flare if there is none, then each frame eases the light
 * and the flare scale toward their targets and adds or detaches the trail. Despawn clears the
 * flare and the trail before returning the object to the pool.
 */
using PathologicalGames;
using UnityEngine;

public class EngineGlow : MonoBehaviour {
	[SerializeField]
	Glow glowPrefab;
	FXGlow glow;
	ParticleFX trail;
	new Light light;
	float size;
	Color color;
	const float growRate = 4;
	const float decayRate = 8;
	const float lightRange = 10;

	public bool IsEngineActive { get; set; }

	public bool IsAfterburning { get; set; }

	/// <summary>
	/// Intensity is 2.5 plus a fifth of size; for example, size 10 gives 4.5, which LateUpdate
	/// doubles to 9 while afterburning.
	/// </summary>
	float LightIntensity { get { return 2.5f + (size / 5); } }

	void Awake ()
	{
		light = gameObject.AddComponent<Light> ();
		AlloyAreaLight areaLight = gameObject.AddComponent<AlloyAreaLight> ();
	}

	public static EngineGlow Create (Vector3 pos, Transform parent, Color color, float size)
	{
		SpawnPool pool = PoolHelper.Get (PoolHelper.Types.FX);
		EngineGlow fx = pool.Spawn (Singleton<SharedAssets>.Instance.fx.engineGlow.transform).GetComponent<EngineGlow> ();
		fx.transform.position = pos;
		fx.transform.parent = parent;
		fx.transform.localScale = Vector3.one;
		fx.Init (color, size);

		return fx;
	}

	private void Init (Color color, float size)
	{
		this.color = color;
		this.size = size;
		light.color = color;
		light.range = lightRange;
	}

	private void GetFlare ()
	{
		glow = FXGlow.Create (transform.position, transform, glowPrefab, size, color);
	}
	public void ClearFlare ()
	{
		if (glow) {
			glow.Despawn ();
			glow = null;
		}
	}

	void GetTrail ()
	{
		trail = ParticleFX.CreateEngineTrail (transform.position, size, color, transform);
	}

	public void ClearTrail ()
	{
		if (trail) {
			trail.Detach ();
			trail = null;
		}
	}

	void LateUpdate ()
	{
		if (!glow) {
			GetFlare ();
		}

		// A flare that has finished is refreshed in place rather than created again.
		if (!glow.IsAlive) {
			glow.Refresh ();
		}

		if (IsEngineActive) {
			float intensity = IsAfterburning ? LightIntensity * 2 : LightIntensity;
			// Growing moves at 4 units per second, so intensity rises from 0 to 4.5 in about 1.1
			// s; fading moves at 8 per second, twice as fast.
			light.intensity = Mathf.MoveTowards (light.intensity, intensity, growRate * Time.deltaTime);
			glow.transform.localScale = Vector3.MoveTowards (glow.transform.localScale, Vector3.one, growRate * Time.deltaTime);

			if (!trail) {
				GetTrail ();
			}
		} else {
			light.intensity = Mathf.MoveTowards (light.intensity, 0, decayRate * Time.deltaTime);
			glow.transform.localScale = Vector3.MoveTowards (glow.transform.localScale, Vector3.zero, decayRate * Time.deltaTime);
			// The trail is detached rather than despawned, and a new one is made the next time the
			// engine becomes active.
			if (trail) {
				trail.Detach ();
				trail = null;
			}
		}
	}

	public void Despawn ()
	{
		ClearFlare ();
		ClearTrail ();
		// The object is unparented before it goes back to the pool so that it no longer moves with
		// its former ship.
		transform.parent = null;
		IsEngineActive = false;
		PoolHelper.Get (PoolHelper.Types.FX).Despawn (transform);
	}
}
