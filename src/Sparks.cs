/*
 * Asset of spark settings: sprite material and tiling, size curve, colour gradient, gravity, drag
 * and lifetime.
 */
using UnityEngine;

[CreateAssetMenu]
public class Sparks : ScriptableObject
{
	public Material material;
	public Vector2Int tiles;

	public AnimationCurve size;
	public Gradient gradient;

	public float gravity;
	public float drag;

	public float lifetime;
}
