/*
 * Asset holding a ring texture with its expansion rate and lifetime.
 */
using UnityEngine;

[CreateAssetMenu]
public class Ring : ScriptableObject
{
	public Texture2D texture;
	public float expansionRate;
	public float lifetime;
}
