/*
 * Asset holding a decal projection with its size, lifetime, glow intensity and glow decay rate.
 */
using UnityEngine;

[CreateAssetMenu]
public class DecalData : ScriptableObject {
	public LlockhamIndustries.Decals.Projection projection;
	public float size;
	public float lifetime;
	public float glowIntensity;
	public float glowDecayRate;
}
