/*
 * A small destructible target on a surface that counts as an enemy. Create places it facing along
 * the surface normal. Awake gives it a flat trigger box and health scaled by difficulty.
 * ReceiveDamage subtracts each hit until health is zero or less, and then Die hides it and spawns
 * debris, an explosion, a flash and a sound.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Greeble : MonoBehaviour, IHittable
{
    #region Members
    private const float hitRadius = 1.0f;
    private const float baseHealth = 20.0f;

    private BoxCollider collider;

    private float health;
    #endregion// Members

    public int ID { get { return -1; } }

    public short Team { get { return Composer.EnemyTeam; } }

    public float TotalHealth { get { return this.health; } }

    public bool ReflectsAttacks { get { return false; } }

    public bool IsPenetrable { get { return false; } }

    /// <summary>
    /// Damage is the weapon's damage times the impact's modifier. Returns true on the killing hit;
    /// any later call also finds health at or below zero and runs Die again.
    /// </summary>
    public bool ReceiveDamage(WeaponPacket wp, ImpactPacket ip)
    {
        this.health -= wp.Damage * ip.DamageMod;

        if (this.health <= 0.0f)
            Die();

        return (this.health <= 0.0f);
    }

    public static Greeble Create(Vector3 pos, Vector3 normal, Transform parent)
    {
        // AddComponent runs Awake at once, so health and collider exist before the position is
        // set.
        var greeble = new GameObject("Greeble").AddComponent<Greeble>();
        greeble.transform.position = pos;
        greeble.transform.rotation = Quaternion.LookRotation(normal);
        greeble.transform.parent = parent;

        return greeble;
    }

    #region Core
    private void Awake()
    {
        this.gameObject.layer = LayerHelper.level;

        // Each difficulty step adds 25%: difficulty 2 gives 20 × 1.5 = 30 health.
        this.health = Greeble.baseHealth * (1.0f + Singleton<Composer>.Instance.Session.Difficulty * 0.25f);

        this.collider = this.gameObject.AddComponent<BoxCollider>();
        // A flat 1 × 1 box with no depth, pushed 0.1 forward off the surface.
        this.collider.size = new Vector3(hitRadius, hitRadius, 0.0f);
        this.collider.center = Vector3.forward * 0.1f;
        this.collider.isTrigger = true;
    }
    #endregion// Core

    #region Helpers
    private void Die()
    {
        this.gameObject.SetActive(false);

        Debris.SpawnDebris(4.0f, 1.5f, this.transform.position, 4.0f, true, this.transform.forward, Vector3.zero);
        FXExplosion.CreateSlow(this.transform.position, this.transform.forward, null, 4.0f);

        FXFlash.Create(this.transform.position, Vector3.forward, null, 8.0f, Colors.Blast.Color);

        MasterAudio.PlaySound3DAtVector3AndForget("Explosion 01", this.transform.position);
    }
    #endregion// Helpers
}
