/*
 * Tuning asset read by AreaOfEffect; playerColor or enemyColor is chosen by the packet's AI flag,
 * and assets saved under the name color load into playerColor.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu]
public class AreaOfEffectData : ScriptableObject
{
	public FloatValue damage;
	public FloatValue aiDamage;
	public FloatValue radius;
	public FloatValue lifetime;
	public FloatValue force;
	public FloatValue screenshake;
	public DamageFlags damageFlags;
	[FormerlySerializedAs("color")]
	public SColor playerColor;
	public SColor enemyColor;
	public StringValue hitSound;
}
