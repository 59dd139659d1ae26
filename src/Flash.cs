/*
 * Asset holding a flash effect's material, duration and decay rate.
 */
using UnityEngine;

[CreateAssetMenu]
public class Flash : ScriptableObject {
	public Material material;
	public float duration;
	public float decayRate;
}
