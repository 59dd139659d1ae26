using UnityEngine;

/// <summary>
/// Spawn effect: two orbiting sparks with trails that spiral inward and grow, while a centre glow
/// grows and fades in, then a flash and light on despawn.
/// </summary>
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

	private TrailFX[] trails = new TrailFX[2];

	public static FXSpawn Create(Vector3 pos, Transform parent, float size, float duration, Color color)
	{
		FXSpawn spawnFX = Singleton<SharedAssets>.Instance.fx.spawnFX;
		FXSpawn component = PoolHelper.Get(PoolHelper.Types.FX).Spawn(spawnFX.transform, pos, Quaternion.identity, parent).GetComponent<FXSpawn>();
		component.Init(size, duration, color);
		return component;
	}
	private void Init(float size, float duration, Color color)
	{
		this.size = size;
		this.duration = duration;
		this.color = color;
		startTime = Time.time;
		lifetime = duration;
		ParticleSystem.MainModule main = system.main;
		main.simulationSpace = ParticleSystemSimulationSpace.Local;
		renderer.material = material;
		ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
		emitParams.startColor = color;
		emitParams.startSize = size;
		emitParams.startLifetime = duration;
		// Buffer slots 0 and 1 are the orbiting sparks and slot 2 the centre; Update relies on
		// this emission order.
		system.Emit(emitParams, 2);
		emitParams = default(ParticleSystem.EmitParams);
		emitParams.startColor = color;
		// The centre starts invisible; Update sets its size every frame.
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
		float num = Time.time - startTime;
		// The orbit radius shrinks linearly from 4 times the size to zero at the end of the
		// duration.
		float num2 = (1f - num / duration) * size * 4f;
		// Angle in radians at 10 per second; adding startTime only offsets the phase.
		float num3 = (Time.time + startTime) * 10f;
		float num4 = Mathf.Sin(num3) * num2;
		float num5 = Mathf.Cos(num3) * num2;
		Vector3 position = new Vector3(num4, 0f, num5);
		Vector3 position2 = new Vector3(0f - num4, 0f, 0f - num5);
		FXBase.particleBuffer[0].position = position;
		FXBase.particleBuffer[1].position = position2;
		trails[0].transform.localPosition = position;
		trails[1].transform.localPosition = position2;
		// The sparks grow from 1.5 to 3 times the size, following a cubic ease-in.
		float num6 = (1f + Mathf.Pow(num / duration, 3f)) * size * 1.5f;
		FXBase.particleBuffer[0].startSize = num6;
		FXBase.particleBuffer[1].startSize = num6;
		num3 = Mathf.Pow(num / duration, 3f);
		// Over the duration the centre grows from 2.5 to 5 times the size and fades in from
		// transparent to opaque on the same cubic curve.
		FXBase.particleBuffer[2].startSize = (0.5f + num3 / 2f) * size * 5f;
		FXBase.particleBuffer[2].startColor = color.SetAlpha(num3);
		SetBuffer();
		UpdateLifetime();
	}
	public override void Despawn()
	{
		base.Despawn();
		// The light and flash are placed at the position before the trails are released.
		LightFX.Create(base.transform.position, new LightFX.Params(0.5f, size * 8f, 4f), color, false, null, true);
		FXFlash.Create(base.transform.position, Vector3.zero, null, size * 4f, color);
		TrailFX[] array = trails;
		foreach (TrailFX trailFX in array)
		{
			trailFX.Despawn();
		}
	}
}
