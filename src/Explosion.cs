/*
 * Asset describing an explosion effect: its material, tile counts and lifetime.
 */
using UnityEngine;

[CreateAssetMenu]
public class Explosion : ScriptableObject {
	public Material material;
	public Vector2Int tiles;
	public float lifetime;
}
