/*
 * Ships register by ID in an AINetwork, which keeps one shared TargetData that uploads overwrite
 * when fresher, while AIMovementPacket holds a normalized direction, speed and rank that Combine
 * merges pairwise.
 */
using System.Collections.Generic;
using UnityEngine;

public struct AIMovementPacket
{
    public Vector3 dir;
    public float speed;
    public short rank;

    public AIMovementPacket(Vector3 dir, float speed = 1f, short rank = 0)
    {
        this.dir = dir.normalized;
        this.speed = speed;
        this.rank = rank;
    }

    /// <summary>
    /// A higher non-negative rank wins outright; equal ranks, or a -1 rank against a higher one,
    /// blend into the averaged direction and speed with the larger rank, e.g. ranks -1 and 2 give a
    /// blend ranked 2.
    /// </summary>
    public static AIMovementPacket Combine(AIMovementPacket p1, AIMovementPacket p2)
    {
        if (p1.rank != -1 && p1.rank < p2.rank)
        {
            return p2;
        }
        if (p2.rank != -1 && p2.rank < p1.rank)
        {
            return p1;
        }
        Vector3 dir = Vector3.zero;
        float speed = 0;
        short rank = -1;
        dir = (p1.dir / 2) + (p2.dir / 2);
        speed = (p1.speed / 2) + (p2.speed / 2);
        rank = (short)Mathf.Max(p1.rank, p2.rank);
        return new AIMovementPacket(dir, speed, rank);
    }
}



public class AINetwork : MonoBehaviour
{
    private HashSet<double> members = new HashSet<double>();
    public TargetData TargetData => _targetData;
    private TargetData _targetData = new TargetData();

    public void JoinNetwork(Ship ship)
    {
        if (!members.Contains(ship.ID))
        {
            members.Add(ship.ID);
        }
    }

    public void LeaveNetwork(Ship ship)
    {
        if (members.Contains(ship.ID))
        {
            members.Remove(ship.ID);
        }
    }

    public void UploadTargetInfo(TargetData td)
    {
        // Smaller TimeSinceContact means a more recent contact, so only newer data replaces a
        // valid target.
        if (!this.TargetData.IsValid || td.TimeSinceContact < this.TargetData.TimeSinceContact)
        {
            this.TargetData.Set(td);
        }
    }

}
