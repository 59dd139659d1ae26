/*
 * An immutable value describing one impact: point, travel direction, surface normal, layer, target
 * position, speed and damage multiplier.
 */
using UnityEngine;

public struct ImpactPacket
{
    public Vector3 Point { get; private set; }
    public Vector3 Dir { get; private set; }
    public Vector3 Normal { get; private set; }
    public Vector3 TargetPos { get; private set; }
    public int Layer { get; private set; }
    public float Speed { get; private set; }
    public float DamageMod { get; private set; }

    public ImpactPacket(Vector3 point, Vector3 dir, Vector3 normal, int layer, Vector3 targetPos, float speed, float damageMod = 1f) : this()
    {
        Point = point;
        // Direction and normal are normalised here, so callers may pass raw vectors. A zero normal
        // stays zero, and Fire.CreateBurst treats that as no surface.
        Dir = dir.normalized;
        Normal = normal.normalized;
        Layer = layer;
        TargetPos = targetPos;
        Speed = speed;
        DamageMod = damageMod;
    }
}
