/*
 * Emits a single corona particle from a pooled FXBase, using one of three serialized Corona
 * presets chosen by type. Create always spawns a camera-facing instance. For a non-zero normal it
 * spawns a second instance, rotated along the normal and aligned in local space so that it lies on
 * the surface. The lifetime comes from the preset, and Update leaves expiry to
 * FXBase.UpdateLifetime.
 */
using UnityEngine;

public class FXCorona : FXBase
{
	[SerializeField] Corona energy = default;
	[SerializeField] Corona explosion = default;
	[SerializeField] Corona blink = default;
	
	Corona corona;
	float size;
	Color color;

	protected override PoolHelper.Types Pool => PoolHelper.Types.Corona;

	public enum Types
	{
		Energy,
		Explosion,
		Blink
	}

	// Init

	public static void Create (Vector3 pos, Vector3 normal, Transform parent, Types type, float size, Color color)
	{
		FXCorona coronaFX = Singleton<SharedAssets>.Instance.fx.coronaFX;

		FXCorona fx = PoolHelper.Get(coronaFX.Pool).Spawn(coronaFX.transform, pos, Quaternion.identity, parent).GetComponent<FXCorona>();
		fx.Init(type, size, color, false);

		if (normal != Vector3.zero)
		{
			Quaternion rot = Quaternion.LookRotation(normal);

			fx = PoolHelper.Get(coronaFX.Pool).Spawn(coronaFX.transform, pos, rot, parent).GetComponent<FXCorona>();
			fx.Init(type, size, color, true);
		}
	}

	void Init (Types type, float size, Color color, bool planar)
	{
		switch(type)
		{
			case Types.Energy: corona = energy; break;

			case Types.Explosion: corona = explosion; break;

			case Types.Blink: corona = blink; break;
		}

		this.size = size;
		this.color = color;

		lifetime = corona.lifetime;

		renderer.material = corona.material;
		renderer.alignment = planar ? ParticleSystemRenderSpace.Local : ParticleSystemRenderSpace.View;

		ParticleSystem.MainModule main = system.main;
		main.simulationSpace = ParticleSystemSimulationSpace.Local;

		ParticleSystem.SizeOverLifetimeModule sol = system.sizeOverLifetime;
		sol.enabled = true;
		// The size-over-lifetime curve from the preset scales whatever start size the particle is
		// emitted with.
		sol.size = new ParticleSystem.MinMaxCurve(1f, corona.size);

		ParticleSystem.ColorOverLifetimeModule col = system.colorOverLifetime;
		col.enabled = true;
		col.color = corona.color;

		// Single particle

		ParticleSystem.EmitParams p = new ParticleSystem.EmitParams();
		// The caller's color and size set the particle's start values, and the preset's
		// color-over-lifetime gradient is then applied on top of them.
		p.startColor = color;
		p.startSize = size;
		p.startLifetime = corona.lifetime;

		system.Emit(p, 1);
	}

	// Update

	void Update ()
	{
		UpdateLifetime();
	}
}
