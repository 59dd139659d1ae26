/*
 * Holds data for one pulse: material, colour gradient, size curve and rotation.
 */
using UnityEngine;

public class PulseData : ScriptableObject
{
	public Material material;
	public Gradient color;
	public AnimationCurve size;
	public float rotation;
}
