/*
 * Pickup data for an orbitor: the weapon and mesh it uses, tuning constants, and pickup flags.
 * IsAutoPickup returns true for every ship, and the flags make it despawn, skip interaction and
 * use a light.
 */
using UnityEngine;

[CreateAssetMenu]
public class OrbitorData : PickupData
{
    public const float orbitDist = 0.85f;
    public const float orbitSpeed = 180;
    public const string deathSound = "Ship Explosion";
    public const string tag = "tagPickup001";

    public const float orbitorDecell = 0.03f;
    public const float weaponKnockback = 0.5f;
    public const float ownerVelocityScale = 0.05f;
    public const int shots = 150;
    public const int maxOrbitors = 4;

    public WeaponData weapon;
    public MeshData meshData;

    public override bool Despawns => true;
    public override bool IsInteractable => false;
    
    public override bool IsAutoPickup(Ship ship)
    {
        return true;
    }

    public override bool UseLight => true;
    public override PickupTypes Type => PickupTypes.Orbitor;
}
