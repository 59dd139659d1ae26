/*
 * Asset describing a corona effect: its material, lifetime, color gradient and size curve.
 */
using UnityEngine;

[CreateAssetMenu]
public class Corona : ScriptableObject {
	public Material material;
	public float lifetime;
	public Gradient color;
	public AnimationCurve size;
}
