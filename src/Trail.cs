/*
 * Holds trail settings as an asset: size, density, size curve and gradient.
 */
using UnityEngine;

public class Trail : ScriptableObject
{
	public float size;
	public float density;
	public AnimationCurve sizeCurve;
	public Gradient gradient;
}
