/*
 * Asset describing a trail of rings: which Ring, its density and size, and how it is aligned.
 */
using UnityEngine;

[CreateAssetMenu]
public class RingTrailData : ScriptableObject
{
	public enum Alignment
	{
		Forward,
		Up
	}

	public Ring ring;
	public float density;
	public float size;
	public Alignment alignment;
}
