/*
 * Pooled pulse effect built on FXBase. Awake turns on the size, color and rotation over lifetime
 * modules once per pooled object. Create spawns from the pool named by Pool under the given
 * parent. Init then copies one PulseData's material, size curve, color gradient and rotation into
 * those modules, with the start color taken from the caller.
 */
using UnityEngine;

public class FXPulse : FXBase
{
	private PulseData data;

	protected override PoolHelper.Types Pool
	{
		get
		{
			return PoolHelper.Types.Pulse;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = system.sizeOverLifetime;
		sizeOverLifetime.enabled = true;
		ParticleSystem.ColorOverLifetimeModule colorOverLifetime = system.colorOverLifetime;
		colorOverLifetime.enabled = true;
		ParticleSystem.RotationOverLifetimeModule rotationOverLifetime = system.rotationOverLifetime;
		rotationOverLifetime.enabled = true;
	}
	public static FXPulse Create(Transform parent, PulseData data, float size, Color color)
	{
		FXPulse prefab = PooledAssets.Pulse;
		FXPulse pulse = PoolHelper.Get(prefab.Pool).Spawn(prefab.transform, parent).GetComponent<FXPulse>();
		pulse.Init(data, size, color);
		return pulse;
	}
	private void Init(PulseData data, float size, Color color)
	{
		this.data = data;
		renderer.material = data.material;
		ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = system.sizeOverLifetime;
		// Size multiplier curve running from 1 to data.size across each particle's life.
		sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, data.size);
		ParticleSystem.MainModule main = system.main;
		main.startColor = color;
		ParticleSystem.ColorOverLifetimeModule colorOverLifetime = system.colorOverLifetime;
		colorOverLifetime.color = data.color;
		ParticleSystem.RotationOverLifetimeModule rotationOverLifetime = system.rotationOverLifetime;
		// Rotation over lifetime is set on the x axis only.
		rotationOverLifetime.x = data.rotation;
	}
}
