/*
 * Serializable spawn settings: a boss flag and a weight.
 */
using System;

[Serializable]
public class SpawnParams
{
	public bool boss;
	public float weight;
}
