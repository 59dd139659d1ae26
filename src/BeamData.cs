/*
 * Beam look settings; Beam widens width by 0.1 per effect level.
 */
using UnityEngine;

[CreateAssetMenu]
public class BeamData : ScriptableObject
{
	public Material material;
	public float width;
	public Glow endGlow;

	public const float beamWidthPerLevel = 0.1f;
}
