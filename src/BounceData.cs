/*
 * Asset settings for bouncing shots: bounce count and surface angle limits, homing and damage
 * reduction options, lifetime, and the impact played on each bounce.
 */
using UnityEngine;

[CreateAssetMenu]
public class BounceData : ScriptableObject
{
    public const float damageReduction = 0.15f;
    public const float homingMinDot = 0.1f;

    public int maxBounces;
    public float maxSurfaceAngle;
    public bool homing;
    public bool bounceReducesDamage;
    public float maxLifetime;

    public ImpactData bounceImpact;
}
