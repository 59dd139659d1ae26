/*
 * Emits a core flash particle and a faint glow particle three times larger. Every frame it shrinks
 * both by reading and writing the particle buffer, the glow at twice the rate. It despawns as soon
 * as the core's size reaches zero and otherwise falls back to the lifetime check in FXBase. As
 * with the other surface effects, a non-zero normal adds a second, surface-aligned instance.
 */
using UnityEngine;

public class FXFlash : FXBase
{
	[SerializeField] Flash settings = default;

	protected override PoolHelper.Types Pool => PoolHelper.Types.Flash;

	// Init

	public static void Create(Vector3 pos, Vector3 normal, Transform parent, float size, Color color)
	{
		FXFlash flashFX = Singleton<SharedAssets>.Instance.fx.flashFX;

		FXFlash fx = PoolHelper.Get(flashFX.Pool).Spawn(flashFX.transform, pos, Quaternion.identity, parent).GetComponent<FXFlash>();
		fx.Init(size, color, false);

		if (normal != Vector3.zero)
		{
			Quaternion rot = Quaternion.LookRotation(normal);

			fx = PoolHelper.Get(flashFX.Pool).Spawn(flashFX.transform, pos, rot, parent).GetComponent<FXFlash>();
			fx.Init(size, color, true);
		}
	}

	void Init(float size, Color color, bool planar)
	{
		lifetime = settings.duration;

		renderer.material = settings.material;
		renderer.alignment = planar ? ParticleSystemRenderSpace.Local : ParticleSystemRenderSpace.View;
		renderer.maxParticleSize = 20;

		// Setup

		ParticleSystem.MainModule main = system.main;
		main.simulationSpace = ParticleSystemSimulationSpace.Local;

		transform.localScale = Vector3.one;

		// Core particle

		ParticleSystem.EmitParams p = new ParticleSystem.EmitParams();
		p.startColor = color;
		p.startSize = size;
		p.startLifetime = settings.duration;

		system.Emit(p, 1);

		// Glow particle
		p = new ParticleSystem.EmitParams();
		// The glow's alpha is 3% of the core's alpha; for example, an alpha of 1 becomes 0.03.
		p.startColor = color.SetAlpha(color.a * 0.03f);
		p.startSize = size * 3f;
		p.startLifetime = settings.duration * 0.5f;

		system.Emit(p, 1);
	}

	// Update
	
	void Update ()
	{
		GetBuffer();

		// Index 0 is read as the core and index 1 as the glow, the order in which Init emits them.
		// For example, a decayRate of 10 over a 0.1 second frame shrinks the core by 1 and the
		// glow by 2.
		particleBuffer[0].startSize = Mathf.Max(0, particleBuffer[0].startSize - settings.decayRate * Time.deltaTime);
		particleBuffer[1].startSize = Mathf.Max(0, particleBuffer[1].startSize - (settings.decayRate * 2f) * Time.deltaTime);

		SetBuffer();

		if (particleBuffer[0].startSize <= 0)
			Despawn();
		else
			UpdateLifetime();
	}
}
