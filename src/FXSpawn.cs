/*
 * Pooled spawn effect on FXBase that emits three particles: two sparks at the given size and a
 * center particle at size zero. Each frame, Update reads the particles into the shared FXBase
 * buffer and moves the two sparks to opposite points of a circle that shrinks as time passes. Two
 * trails follow the sparks, the sparks and center grow, and the center fades in. Despawn adds a
 * light and a flash at the spot.
 */
using UnityEngine;

public class FXSpawn : FXBase
{
	private const float rotationRate = 10f;

	private const float sparkSize = 1.5f;

	private const float centerSize = 5f;

	[SerializeField]
	private Material material;

	[SerializeField]
	private TrailData trailData;

	private float duration;

	private float size;

	private Color color;

	private float startTime;

	/// <summary>
	/// One trail per spark, matched by index to particles 0 and 1.
	/// </summary>
	private TrailFX[] trails = new TrailFX[2];

	public static FXSpawn Create(Vector3 pos, Transform parent, float size, float duration, Color color)
	{
		FXSpawn spawnFX = Singleton<SharedAssets>.Instance.fx.spawnFX;
		FXSpawn spawn = PoolHelper.Get(PoolHelper.Types.FX).Spawn(spawnFX.transform, pos, Quaternion.identity, parent).GetComponent<FXSpawn>();
		spawn.Init(size, duration, color);
		return spawn;
	}
	private void Init(float size, float duration, Color color)
	{
		this.size = size;
		this.duration = duration;
		this.color = color;
		startTime = Time.time;
		// Sets the FXBase lifetime field to the duration, which UpdateLifetime is given each
		// frame.
		lifetime = duration;
		ParticleSystem.MainModule main = system.main;
		main.simulationSpace = ParticleSystemSimulationSpace.Local;
		renderer.material = material;
		ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
		emitParams.startColor = color;
		emitParams.startSize = size;
		emitParams.startLifetime = duration;
		// Update treats buffer entries 0 and 1 as these two sparks and entry 2 as the center,
		// following this emission order.
		system.Emit(emitParams, 2);
		emitParams = default(ParticleSystem.EmitParams);
		emitParams.startColor = color;
		emitParams.startSize = 0f;
		emitParams.startLifetime = duration;
		system.Emit(emitParams, 1);
		for (int i = 0; i < trails.Length; i++)
		{
			trails[i] = TrailFX.Create(trailData, color, base.transform.position, base.transform);
		}
	}
	private void Update()
	{
		GetBuffer();
		float elapsed = Time.time - startTime;
		// Example: size 1 at half the duration gives a radius of 0.5 × 1 × 4 = 2, which reaches 0
		// at the end.
		float radius = (1f - elapsed / duration) * size * 4f;
		float num3 = (Time.time + startTime) * 10f;
		float x = Mathf.Sin(num3) * radius;
		float z = Mathf.Cos(num3) * radius;
		Vector3 position = new Vector3(x, 0f, z);
		// The mirrored point keeps the two sparks on opposite sides of the center.
		Vector3 position2 = new Vector3(0f - x, 0f, 0f - z);
		FXBase.particleBuffer[0].position = position;
		FXBase.particleBuffer[1].position = position2;
		trails[0].transform.localPosition = position;
		trails[1].transform.localPosition = position2;
		// Example: at half the duration with size 1, the spark size is (1 + 0.125) × 1.5 = 1.6875.
		float sparkSize = (1f + Mathf.Pow(elapsed / duration, 3f)) * size * 1.5f;
		FXBase.particleBuffer[0].startSize = sparkSize;
		FXBase.particleBuffer[1].startSize = sparkSize;
		num3 = Mathf.Pow(elapsed / duration, 3f);
		// The center goes from 2.5 × size to 5 × size, and its alpha follows the same cubic ratio
		// so it fades in near the end.
		FXBase.particleBuffer[2].startSize = (0.5f + num3 / 2f) * size * 5f;
		FXBase.particleBuffer[2].startColor = color.SetAlpha(num3);
		SetBuffer();
		UpdateLifetime();
	}
	public override void Despawn()
	{
		base.Despawn();
		// The light and flash are created at the effect's last position after the base despawn,
		// and the trails are despawned with it.
		LightFX.Create(base.transform.position, new LightFX.Params(0.5f, size * 8f, 4f), color, false, null, true);
		FXFlash.Create(base.transform.position, Vector3.zero, null, size * 4f, color);
		foreach (TrailFX trailFX in trails)
		{
			trailFX.Despawn();
		}
	}
}
