/*
 * Drives a pooled afterburner effect. Awake records each particle system's authored start alpha
 * and size. Init scales those sizes, and Activate recolours the systems with the stored alphas,
 * tweens the cones in and starts a smoke trail, a flash and a looping sound. Deactivate stops and
 * hides everything and releases the trail and sound. Despawn deactivates and then returns the
 * object to the FX pool, so Activate must have run before either of these is called.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using PathologicalGames;

public class Thruster : MonoBehaviour
{
	[SerializeField] private GameObject innerCone;
	[SerializeField] private GameObject outerCone;
	[SerializeField] private ParticleSystem flare;
	[SerializeField] private ParticleSystem core;
	[SerializeField] private ParticleSystem glow;
	[SerializeField] private ParticleSystem smoke;

	private ParticleFX smokeTrail;

	private float scaleDuration = 0.3f;
	private Vector3 thrusterScale = new Vector3(0.4f, 0.4f, 1.2f);

	private Color fxColor;
	private float size;
	private SoundFX sound;

	private float flareAlpha;
	private float coreAlpha;
	private float glowAlpha;
	private float flareSize;
	private float coreSize;
	private float glowSize;
	private float smokeSize;

	/// <summary>
	/// Base values are read once, so repeated Init calls on a pooled instance scale from the
	/// authored sizes instead of compounding.
	/// </summary>
	void Awake()
	{           
		var main = flare.main;
		flareAlpha = main.startColor.color.a;
		flareSize = main.startSize.constant;

		main = core.main;
		coreAlpha = main.startColor.color.a;
		coreSize = main.startSize.constant;

		main = glow.main;
		glowAlpha = main.startColor.color.a;
		glowSize = main.startSize.constant;

		main = smoke.main;
		smokeSize = main.startSize.constant;
	}

	public static Thruster Create(Vector3 pos, Quaternion rot, Transform parent, float size, Color color)
	{
		var thruster = PoolHelper.Get(PoolHelper.Types.FX).Spawn(Singleton<SharedAssets>.Instance.fx.afterburnThruster.transform, pos, rot, parent).GetComponent<Thruster>();
		thruster.Init(size, color);
		return thruster;
	}

	private void Init(float size, Color color)
	{
		this.size = size;
		fxColor = color;

		var main = flare.main;
		main.startSize = flareSize * size;

		main = core.main;
		main.startSize = coreSize * size;

		main = glow.main;
		main.startSize = glowSize * size;

		main = smoke.main;
		main.startSize = smokeSize * size;
	}

	private void UpdateColors()
	{
		var main = flare.main;
		// Only the hue comes from fxColor; each system keeps its own authored alpha.
		main.startColor = fxColor.SetAlpha(flareAlpha);

		main = core.main;
		main.startColor = fxColor.SetAlpha(coreAlpha);

		main = glow.main;
		main.startColor = fxColor.SetAlpha(glowAlpha);

		innerCone.GetComponent<MeshRenderer>().material.SetColor(ShaderHelper.TintColorID, fxColor);
		outerCone.GetComponent<MeshRenderer>().material.SetColor(ShaderHelper.TintColorID, fxColor);
	}

	public void Activate()
	{
		// Cancelling first stops an earlier scale tween from competing with the new one.
		LeanTween.cancel(gameObject);

		UpdateColors();

		flare.Play(true);
		core.Play(true);
		glow.Play(true);

		innerCone.transform.localScale = Vector3.zero;
		// The outer cone starts at full length but zero width, while the inner cone grows from
		// nothing. With a size of 2, both reach (0.8, 0.8, 2.4) after 0.3 seconds.
		outerCone.transform.localScale = Vector3.forward * thrusterScale.z * size;

		LeanTween.scale(innerCone, thrusterScale * size, scaleDuration);
		LeanTween.scale(outerCone, thrusterScale * size, scaleDuration);

		innerCone.SetActive(true);
		outerCone.SetActive(true);

		smokeTrail = ParticleFX.CreateAfterburnerTrail(transform.position, size, transform);
		ParticleFX.CreateFlash(transform.position, size * 6f, fxColor, transform);

		sound = SoundFX.Create(transform.position, transform, Singleton<SharedAssets>.Instance.fx.afterburnSound, true, 0.35f, 20, 50);
		sound.Play();
	}

	public void Deactivate()
	{
		LeanTween.cancel(gameObject);

		flare.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		core.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		glow.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

		innerCone.SetActive(false);
		outerCone.SetActive(false);

		smokeTrail.Detach();
		smokeTrail = null;

		sound.Despawn();
		sound = null;
	}

	public void Despawn()
	{
		Deactivate();

		// Unparenting before the pool takes it back means the object no longer follows the ship it
		// was attached to.
		transform.parent = null;
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
	}
}
