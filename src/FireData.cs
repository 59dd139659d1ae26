/*
 * Asset settings for a fire: loop and burst sounds, damage area, lifetime, colour and collider
 * material, plus movement and timing constants.
 */
using UnityEngine;

[CreateAssetMenu]
public class FireData : ScriptableObject
{
    public const float spreadThreshold = 3f;
    public const float fireDecell = 0.01f;
    public const float fireSpeed = 12;
    public const float damageInterval = 0.25f;
    public const float collisionRadius = 0.5f;
    public const float despawnDelay = 1f;
    public const float loopVolume = 0.1f;
    public const int burstCount = 3;

    public AudioClip loopSound;
    public StringValue burstSound;
    public AreaOfEffectData areaOfEffectData;
    public FloatValue lifetime;
    public SColor color;
    public PhysicMaterial physicMaterial;
}
