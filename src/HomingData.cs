/*
 * Asset settings and constants for homing shots: think time, delays and tracking options.
 */
using UnityEngine;

[CreateAssetMenu]
public class HomingData : ScriptableObject
{
    public const float acquisitionMinDot = 0f;
    public const float trackingMinDot = .2f;
    public const float aquireRange = 50;
    public const float minAngle = 3;

    /// <summary>
    /// Three think times scaled by RndHelper.Mod(.5f), rolled again on every read.
    /// </summary>
    public float AcquireDelay { get { return thinkTime * 3f * RndHelper.Mod(.5f); } }

    public float thinkTime;
    public float homingDelay;
    public bool directionalTracking;
    public bool dotAffectsTurnSpeed;
}
