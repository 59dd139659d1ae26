/*
 * Sends screen shake to nearby cameras from a pooled FX object. DoShake spawns a shaker from the
 * FX pool, copies in the parameters and marks it to despawn when it expires. Each Update then
 * calls Shake, which finds camera-layer colliders within radius plus 12 units and passes each
 * ShipCamera a strength scaled by distance. OnDespawned resets the timer so a reused shaker starts
 * fresh.
 */
using System;
using UnityEngine;
using PathologicalGames;

[Serializable]
public struct ScreenShakeParams
{
	public float			radius;
	public float			duration;
	public float			strength;

	public ScreenShakeParams(ScreenShakeParams p)
	{
		this.radius = p.radius;
		this.duration = p.duration;
		this.strength = p.strength;
	}

	public ScreenShakeParams(float radius, float duration, float strength)
	{
		this.radius = radius;
		this.duration = duration;
		this.strength = strength;
	}
}

public class ScreenShaker : MonoBehaviour
{
	public bool				destroyOnExpire;
	float					localTime;
	public ScreenShakeParams shakeParams;

	void Update()
	{
		Shake();

		// A duration of exactly -1 skips the timer, so localTime never advances and the shaker
		// never despawns itself.
		if (shakeParams.duration != -1f)
		{
			localTime += Time.deltaTime;

			if (localTime > shakeParams.duration && destroyOnExpire)
				PoolManager.Pools["FX"].Despawn(transform);
		}
	}

	void OnDespawned()
	{
		localTime = 0f;
	}

	void Shake()
	{
		// Don't send if we've been going for longer than intended duration
		if (shakeParams.duration != -1f && localTime > shakeParams.duration)
			return;

		int layerMask = LayerHelper.cameraMask;
		int numColliders = Physics.OverlapSphereNonAlloc(transform.position, shakeParams.radius + 12, PhysicsHelper.cBuffers[0], layerMask);

		for (int i = 0; i < numColliders; i++)
		{
			Collider collider = PhysicsHelper.cBuffers[0][i];

			if (!collider)
				continue;

			ShipCamera cam = collider.GetComponent<ShipCamera>();

			float distance = Vector3.Distance(transform.position, cam.transform.position);

			// Strength grows with radius and falls with distance, then scales by frame time. For
			// example, strength 2, radius 10 and a camera 5 units away give 2 * 10 / 5 = 4, times
			// deltaTime.
			float adjustedScale = (shakeParams.strength * shakeParams.radius / distance) * Time.deltaTime;

			cam.ReceiveScreenShake(transform.position, adjustedScale, shakeParams);
		}
	}

	public static void DoShake(Vector3 pos, ScreenShakeParams p)
	{
		ScreenShaker prefabShaker = Singleton<SharedAssets>.Instance.fx.screenShaker;

		ScreenShaker newShaker = PoolManager.Pools["FX"]
											.Spawn(prefabShaker.transform, pos, Quaternion.identity)
											.GetComponent<ScreenShaker>();

		newShaker.shakeParams = p;
		newShaker.destroyOnExpire = true;
	}
}
