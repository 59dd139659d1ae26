using UnityEngine;

/// <summary>
/// Prefab-driven one-shot effect that returns itself to the FX pool once every child particle
/// system has finished.
/// </summary>
public class FXOneshot : MonoBehaviour
{
	private ParticleSystem[] particles;

	private float? teleportLifetime;

	public static void CreateTeleport(Vector3 pos, float size, Color color, float simulationSpeed = 1f)
	{
		FXOneshot fXOneshot = FXOneshot.CreateFX(pos, Singleton<SharedAssets>.Instance.fx.teleportFX);
		fXOneshot.transform.localScale = Vector3.one * size;
		fXOneshot.SetSimulationSpeed(simulationSpeed);
		fXOneshot.SetColor(color);
		// Child index 5 is assumed to be a particle system in the teleport prefab; changing the
		// prefab's hierarchy order breaks this.
		ParticleSystem component = fXOneshot.transform.GetChild(5).GetComponent<ParticleSystem>();
		ParticleSystem.MainModule main = component.main;
		if (!fXOneshot.teleportLifetime.HasValue)
		{
			fXOneshot.teleportLifetime = main.startLifetime.constant;
		}
		// Divides the lifetime by the speed; with speed 2 and lifetime 1 this gives 0.5.
		main.startLifetime = fXOneshot.teleportLifetime.Value / simulationSpeed;
		LightFX.Create(pos, new LightFX.Params(1.6f * simulationSpeed, size * 4f, 2f), Colors.Blast.Color, false, null, true);
	}
	private static FXOneshot CreateFX(Vector3 pos, FXOneshot prefab)
	{
		return PoolHelper.Get(PoolHelper.Types.FX).Spawn(prefab.transform, pos, Quaternion.identity).GetComponent<FXOneshot>();
	}
	private void Awake()
	{
		particles = GetComponentsInChildren<ParticleSystem>();
	}
	private void SetSimulationSpeed(float speed)
	{
		ParticleSystem[] array = particles;
		foreach (ParticleSystem particleSystem in array)
		{
			ParticleSystem.MainModule main = particleSystem.main;
			main.simulationSpeed = speed;
		}
	}
	private void SetColor(Color color)
	{
		ParticleSystem[] array = particles;
		foreach (ParticleSystem particleSystem in array)
		{
			ParticleSystem.MainModule main = particleSystem.main;
			// Replaces only the RGB and keeps each system's own prefab alpha.
			particleSystem.startColor = color.SetAlpha(particleSystem.startColor.a);
		}
	}
	private void LateUpdate()
	{
		ParticleSystem[] array = particles;
		foreach (ParticleSystem particleSystem in array)
		{
			// Waits while any system, children excluded, is still alive; an empty array despawns
			// on the first frame.
			if (particleSystem.IsAlive(false))
			{
				return;
			}
		}
		Despawn();
	}
	public void Despawn()
	{
		ParticleSystem[] array = particles;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(base.transform);
	}
}
