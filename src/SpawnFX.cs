/*
 * Plays a pooled spawn effect. Play sizes it from the largest axis of a target renderer's bounds
 * and tints the light and particles. Update then grows a sphere over the given duration, shrinks
 * it over a fixed half second, and despawns it to the "FX" pool. OnDespawned resets the timer and
 * hit flag so the instance can play again after reuse.
 */
using UnityEngine;
using PathologicalGames;

public class SpawnFX : MonoBehaviour
{
	public GameObject sphere;
	public ParticleSystem warmupFX;
	public ParticleSystem hitFX;
	public string warmupSound;
	public string hitSound;

	Mesh target;
	float duration;
	float localTime;
	float scale;
	float despawnDuration;
	Color color;
	Light light;
	AlloyAreaLight areaLight;
	bool hitHasPlayed;
	Renderer renderer;

	void Awake()
	{
		light = GetComponent<Light>();
		areaLight = GetComponent<AlloyAreaLight>();
		renderer = sphere.GetComponent<MeshRenderer>();
	}

	public void Play(Renderer target, Color color, float duration)
	{
		this.color = color;
		this.duration = duration;

		despawnDuration = 0.5f;
        Vector3 target_size = target.bounds.size;
        // For example, a renderer whose bounds measure 2 by 1 by 3 gives a scale of 3.
        scale = Mathf.Max(target_size.x, target_size.y, target_size.z);

        light.color = color;

		var main = warmupFX.main;
		// The colour is blended 80 percent with 20 percent white.
		main.startColor = Color.white * 0.2f + color * 0.8f;
		main.startLifetime = duration; //warmupFX time works differently from the others. Needs to be set manually

		main = hitFX.main;
		main.startColor = Color.white * 0.2f + color * 0.8f;
		main.startLifetime = despawnDuration;
	}

	void Update()
	{
		if (GameManager.IsPaused) return;

		if (localTime < duration + despawnDuration)
		{
			Animate();
			localTime += Time.deltaTime;
		}
		else
		{
			PoolManager.Pools["FX"].Despawn(transform);
		}
	}

	private void Animate()
	{
		// localTime is exactly zero only on the first frame after a reset, so the warmup particles
		// and sound start once.
		if (localTime == 0) 
		{
			warmupFX.Play(true);
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(warmupSound, transform);
		}

		float scaleFactor = localTime / duration;
		if (scaleFactor < 1)
		{
			// 2t − t² rises fast and eases into 1 at t = 1; at t = 0.5 the sphere reaches 0.75 of
			// scale.
			scaleFactor = 2f * scaleFactor - Mathf.Pow(scaleFactor, 2); //Inverse parabola
			sphere.transform.localScale = Vector3.one * scaleFactor * scale;
			light.range = scaleFactor * scale * 1.5f;
		}
		else
		{
			// The factor falls from 1 to 0 over despawnDuration and is then squared; halfway
			// through, 0.5 becomes 0.25.
			scaleFactor = 1 - (localTime - duration) / despawnDuration;
            scaleFactor *= scaleFactor;
            sphere.transform.localScale = Vector3.one * scaleFactor * scale;
			light.range = scaleFactor * scale * 1.5f;

			if (!hitHasPlayed)
			{				
				hitFX.Play(true);
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(hitSound, transform);
				hitHasPlayed = true;
			}
		}

		// Emission uses the factor squared, so it fades faster than the sphere's size.
		renderer.material.SetColor(ShaderHelper.EmissionColorID, scaleFactor * scaleFactor * color * 16);
        light.intensity = scaleFactor * 3f;
        areaLight.Radius = scale;
	}

	void OnSpawned()
	{
		sphere.transform.localScale = Vector3.zero;
	}

	void OnDespawned()
	{
		localTime = 0;
		hitHasPlayed = false;
		warmupFX.Clear(true);
		hitFX.Clear(true);
	}
}
