/*
 * Draws a static layered glow from four particles that never expire, emitted on an FXParticles
 * component added in Awake. The layers are a core, two smaller inner layers, and an outer shell
 * twice the core's size at a quarter of its alpha. Refresh re-emits all four from the stored
 * settings, and Despawn clears the system and detaches it before returning it to the pool.
 */
using UnityEngine;

public class FXGlow : MonoBehaviour
{
	// Particle system

	FXParticles particles;

	// State

	Glow flare;
	float size;
	Color color;

	public bool IsAlive => particles.System.IsAlive();

	// Init
	
	void Awake()
	{
		particles = gameObject.AddComponent<FXParticles>();
	}

	public static FXGlow Create(Vector3 pos, Transform parent, Glow glow, float size, Color color)
	{
		FXGlow fx = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.Glow, pos, Quaternion.identity, parent).GetComponent<FXGlow>();
		fx.Init(glow, size, color);

		return fx;
	}

	void Init(Glow flare, float size, Color color)
	{
		this.flare = flare;
		this.size = size;
		this.color = color;

		particles.Renderer.material = flare.material;
		transform.localScale = Vector3.one;

		Refresh();
	}

	public void Refresh ()
	{
		particles.Reset();

		// Core particle

		ParticleSystem.EmitParams p = new ParticleSystem.EmitParams();
		// The Glow alpha is stored on a 0 to 255 scale, so a value of 255 gives full opacity.
		p.startColor = color.SetAlpha(flare.alpha / 255f);
		p.startSize = size;
		// These particles stay until the system is cleared, for example by the stop-and-clear in
		// Despawn.
		p.startLifetime = Mathf.Infinity;

		particles.System.Emit(p, 1);

		// First glow mod

		p.startSize = size / 3;
		particles.System.Emit(p, 1);

		// Second glow mod

		p.startSize = size / 6;
		particles.System.Emit(p, 1);

		// Outer glow shell

		p.startColor = color.SetAlpha(flare.alpha * 0.25f / 255);
		p.startSize = size * 2;

		particles.System.Emit(p, 1);
	}

	public void Despawn ()
	{
		particles.System.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
		transform.parent = null;

		PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
	}
}
