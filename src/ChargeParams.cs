/*
 * Serializable settings for a charged shot: charge type, time, minimum and curve, plus the
 * projectile size, speed, damage, radius, rotation, ammo cost and projectile that it yields.
 */
using UnityEngine;

[System.Serializable]
public class ChargeParams
{
    public ChargeTypes type;
    public float time;
    public float minCharge;
    public AnimationCurve curve;

    public float projectileSize;
    public float projectileSpeed;
    public float damage;
    public float damageRadius;
    public float rotationSpeed;

    public float ammoCost;

    public Projectile chargedProjectile;    
}
