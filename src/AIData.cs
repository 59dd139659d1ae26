/*
 * Asset of AI tuning values, with two randomized timers derived from think time and a test for
 * formation membership.
 */
using UnityEngine;

[CreateAssetMenu]
public class AIData : ScriptableObject
{
	public const float retreatMinHull = 0.35f;
    public const float dodgeDangerRadius = 12f;

    private const float dodgeTimeBase = 0.5f;
    private const float dodgeTimeMul = 1f;

    /// <summary>
    /// Only the think-time part is randomized: think time 1 with a random factor of 1 gives 0.5 + 1
    /// = 1.5 seconds.
    /// </summary>
    public float DodgeTime { get { return dodgeTimeBase + (thinkTime.value * dodgeTimeMul) * RndHelper.Mod(0.5f); } }
    /// <summary>
    /// Here the whole sum is scaled, so think time 1 and a factor of 1 give 15.
    /// </summary>
    public float ModeTime { get { return (5f + (thinkTime.value * 10f)) * RndHelper.Mod(0.5f); } }

    /// <summary>
    /// Melee, kamikazi and minelayer ships are left out of formations.
    /// </summary>
    public bool FormationMember { get { return !flags.melee && !flags.kamikazi && !flags.minelayer; } }

    public FloatValue thinkTime;
    public FloatValue minRange;
    public FloatValue maxRange;
    public FloatValue sightRange;
    public FloatValue hearingRange;
    public FloatValue fov;
    public FloatValue searchTime;
    public FloatValue provokeTime;
    public FloatValue prediction;

    public AIShip.MovementStyle movementStyle;
    public AIFlags flags;
    public AIProfiles profile;
    public FiringData firingData;
}
