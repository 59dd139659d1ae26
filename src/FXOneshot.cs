/*
 * Pooled one-shot effect whose parts are all the ParticleSystems under the spawned prefab.
 * CreateTeleport spawns the teleport prefab, scales it, and pushes simulation speed and color into
 * every child system. It also rescales one child's start lifetime and adds a light. LateUpdate
 * returns the object to the pool once no child system is alive.
 */
using UnityEngine;

public class FXOneshot : MonoBehaviour
{
	private ParticleSystem[] particles;

	/// <summary>
	/// Authored start lifetime of the child used in CreateTeleport, cached on first use of this
	/// pooled instance so later calls divide the original value, not an already divided one.
	/// </summary>
	private float? teleportLifetime;

	public static void CreateTeleport(Vector3 pos, float size, Color color, float simulationSpeed = 1f)
	{
		FXOneshot teleport = FXOneshot.CreateFX(pos, Singleton<SharedAssets>.Instance.fx.teleportFX);
		teleport.transform.localScale = Vector3.one * size;
		teleport.SetSimulationSpeed(simulationSpeed);
		teleport.SetColor(color);
		ParticleSystem child = teleport.transform.GetChild(5).GetComponent<ParticleSystem>();
		ParticleSystem.MainModule main = child.main;
		if (!teleport.teleportLifetime.HasValue)
		{
			teleport.teleportLifetime = main.startLifetime.constant;
		}
		// Example: cached lifetime 2 and simulationSpeed 2 give a start lifetime of 1.
		main.startLifetime = teleport.teleportLifetime.Value / simulationSpeed;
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
		foreach (ParticleSystem particleSystem in particles)
		{
			ParticleSystem.MainModule main = particleSystem.main;
			main.simulationSpeed = speed;
		}
	}
	private void SetColor(Color color)
	{
		foreach (ParticleSystem particleSystem in particles)
		{
			// Only RGB comes from the argument; each system keeps its own start alpha.
			particleSystem.startColor = color.SetAlpha(particleSystem.startColor.a);
		}
	}
	private void LateUpdate()
	{
		foreach (ParticleSystem particleSystem in particles)
		{
			// Each system is checked without its children; any one still alive delays despawning
			// to a later frame.
			if (particleSystem.IsAlive(false))
			{
				return;
			}
		}
		Despawn();
	}
	public void Despawn()
	{
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(base.transform);
	}
}
