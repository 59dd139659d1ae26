/*
 * Holds weapon trail particle settings as an asset that can be created from the editor's asset
 * menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class WeaponTrail : ScriptableObject
{
	public Material material;
	public Vector2Int tiles;
	public AnimationCurve size;
	public Gradient color;
	public float emissionRate;
	public float radius;
	public float lifetime;
	public float gravity;
	public float speed;
	public float drag;
}
