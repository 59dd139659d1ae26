/*
 * Mergeable effect settings: Add sums the durations and takes the other's prefab, leaving
 * weaponPrefab unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class AreaOfEffectParams
{
	public Weapon weaponPrefab;
	[FormerlySerializedAs("areaOfEffect")]
	public AreaOfEffect areaOfEffectPrefab;
	public float duration;

	public void Add(AreaOfEffectParams p)
	{
		duration += p.duration;
		areaOfEffectPrefab = p.areaOfEffectPrefab;
	}
}
