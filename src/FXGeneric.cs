/*
 * Spawns pooled glow prefabs from the FX pool and attaches each one to a given parent at unit
 * scale. The three creators differ only in which prefab they spawn.
 */
using UnityEngine;

public class FXGeneric : FXBase
{
	protected override bool BlankSystem => false;

	public static void CreateConsumableGlow(Transform parent)
	{
		FXGeneric glow = Singleton<SharedAssets>.Instance.fx.consumableGlow;
		 
		Transform pFX = PoolHelper.Get(PoolHelper.Types.FX).Spawn(glow.transform);
		pFX.transform.localScale = Vector3.one;
		// Passing false keeps the local position, rotation and scale rather than the world ones,
		// so the unit scale set above applies relative to the parent.
		pFX.transform.SetParent(parent, false);
	}

	public static void CreateKeyGlow(Transform parent)
	{
		Transform glow = PooledAssets.KeyGlow;

		Transform pFX = PoolHelper.Get(PoolHelper.Types.FX).Spawn(glow.transform);
		pFX.transform.localScale = Vector3.one;
		pFX.transform.SetParent(parent, false);
	}

	public static void CreateUpgradeGlow(Transform parent)
	{
		Transform glow = PooledAssets.UpgradeGlow;

		Transform pFX = PoolHelper.Get(PoolHelper.Types.FX).Spawn(glow.transform);
		pFX.transform.localScale = Vector3.one;
		pFX.transform.SetParent(parent, false);
	}
}
