/*
 * Pooled glow particle attached to a parent: Create spawns it and Init sets size, lifetime and a
 * 0.15-alpha color before playing. OnDetach unparents the object, and OnDespawned stops and clears
 * the glow and its children.
 */
using UnityEngine;

public class FXOverload : MonoBehaviour
{
	private ParticleSystem glow;

	public static void Create(Vector3 pos, Transform parent, float size, float lifetime, Color color)
	{
		FXOverload overload = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.Overload, pos, Quaternion.identity, parent).GetComponent<FXOverload>();
		overload.Init(size, lifetime, color);
	}
	private void Awake()
	{
		glow = gameObject.GetComponent<ParticleSystem>();
	}
	private void Init(float size, float lifetime, Color color)
	{
		ParticleSystem.MainModule main = glow.main;
		main.startSize = size;
		main.startLifetime = lifetime;
		main.startColor = color.SetAlpha(0.15f);
		glow.Play();
	}
	private void OnDetach()
	{
		transform.parent = null;
	}
	private void OnDespawned()
	{
		glow.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
	}
}
