/*
 * Shows a pooled jump-charge effect on a parent, made of a shell material, glow particles, a light
 * and a looping positional charge sound. Callers drive it through SetProgress, which starts the
 * sound, sets the shader's progress, resizes the glow and scales the light's intensity. Init sets
 * the colors and scales the effect by the radius, and OnDespawned puts progress back to zero and
 * clears the glow.
 */
using UnityEngine;
using UnityEngine.Audio;

public class FXJump : MonoBehaviour
{
	[SerializeField] ParticleSystem glow = default;

	[SerializeField] AudioClip chargeSound = default;
	[SerializeField] AudioMixerGroup mixer = default;

	Material material;
	Light light;
	float radius;
	AudioSource audio;

	float lightRange = 8;
	float lightIntensity = 4;

	// Init

	void Awake ()
	{
		material = GetComponent<MeshRenderer>().material;

		light = gameObject.AddComponent<Light>();
		light.range = lightRange;

		audio = gameObject.AddComponent<AudioSource>();
		audio.clip = chargeSound;
		audio.volume = 0.35f;
		audio.spatialBlend = 1f;
		audio.minDistance = 10f;
		audio.maxDistance = 40f;
		audio.dopplerLevel = 0f;
		audio.pitch = 1f;
		audio.loop = true;
		audio.playOnAwake = false;
		audio.rolloffMode = AudioRolloffMode.Linear;
		audio.outputAudioMixerGroup = mixer;
	}

	public static FXJump Create (Transform parent, float radius, Color color)
	{
		FXJump fx = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.Jump, parent.position, Quaternion.identity, parent).GetComponent<FXJump>();
		fx.Init(radius, color);

		return fx;
	}

	void Init (float radius, Color color)
	{
		material.SetColor("_Shell", color);
		// The glow color is the halfway blend between white and the shell color.
		material.SetColor("_Glow", (Color.white + color) / 2);

		ParticleSystem.MainModule main = glow.main;
		main.startColor = color.SetAlpha(0.1f);

		light.color = color;

		this.radius = radius;
		transform.localScale = Vector3.one * radius;
	}

	public void SetProgress (float value)
	{
		if (!audio.isPlaying)
			audio.Play();

		material.SetFloat("_Progress", value);

		float size = 0;

		// Below 0.9 the glow factor is 0.5 + (value + 0.1)^3, so a value of 0.4 gives 0.625, times
		// radius * 4. At 0.9 the factor reaches 1.5 and then falls linearly to 0.5 at 1.0.
		if (value >= 0.9f)
			size = (1.5f - (value - 0.9f) * 10) * radius * 4;
		else
			size = (0.5f + Mathf.Pow((value + 0.1f), 3)) * radius * 4;

		glow.transform.localScale = Vector3.one * size;

		light.intensity = lightIntensity * value;
	}

	// Despawn

	public void Despawn()
	{
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
	}

	void OnDespawned ()
	{
		SetProgress(0f);
		glow.Clear();
	}
}
