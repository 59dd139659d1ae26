/*
 * Singleton that stays loaded across scenes and holds a SharedFX bundle of shared prefabs,
 * particle systems, materials, sprites and audio, assigned in the inspector. Other code reaches
 * these through the instance's fx field; GetBonusSymbol turns a bonus type into its sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class SharedAssets : Singleton<SharedAssets>
{
    public SharedFX fx;

    void Awake()
    {
        // Keeps the object, and with it every fx reference, alive when a new scene loads.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Only Shield, Hull, Gold and Fuel have sprites here; any other value gets null, which callers
    /// must handle.
    /// </summary>
    public Sprite GetBonusSymbol(BonusTypes bonusType)
    {
        switch (bonusType)
        {
            case BonusTypes.Shield: return fx.shieldSymbol;
            case BonusTypes.Hull: return fx.hullSymbol;
            case BonusTypes.Gold: return fx.goldSymbol;
            case BonusTypes.Fuel: return fx.fuelSymbol;
            default:break;
        }

        return null;
    }
}

/// <summary>
/// Serializable so Unity shows and saves it as a nested field of SharedAssets; it holds references
/// only and has no logic.
/// </summary>
[System.Serializable]
public class SharedFX
{
    public ParticleSystem smallShipExp;
    public ParticleSystem shieldImpact;
    public ParticleSystem hullImpact;
    public ParticleSystem hullDamage;
    public ParticleSystem damagedTrail;
    public ParticleSystem disabledSparks;
    public ParticleSystem explosionSparks;
    public ParticleSystem sparks;
    public ParticleSystem sparksPhysics;
    public ParticleSystem smokeBurst;
    public ParticleSystem smokeRing;
    public ParticleSystem explosionNoSmoke;
    public ParticleSystem explosionFlash;
    public ParticleSystem softFlash;
    public ParticleSystem hardFlash;
    public ParticleSystem flare;
    public ParticleSystem pickupFlash;
    public ParticleSystem pickupExpire;
    public ParticleSystem pickupGlow;
    public ParticleSystem burnFX;
    public ParticleSystem shockFX;
    public ParticleSystem repairFX;

    public GameObject whiteLight;
    public GameObject greenLight;
    public GameObject redLight;

    public SpawnFX teleport;
    public SpawnFX itemSpawn;

    /// <summary>
    /// Lists of debris and trail variants.
    /// </summary>
    public List<Debris> smallDebrisPool;
    public List<GameObject> microDebrisPool;
    public List<ParticleSystem> debrisTrails;

    public Material engineTrailMaterial;
    public Material enemyMapSymbol;
    public Material friendlyMapSymbol;

    public Material damageFlash;
    public Material freezeMaterial;
    public Material cloakMaterial;

    public Mesh freezeMesh;

    public Sprite exoticSymbol;
    public Sprite energySymbol;
    public Sprite kineticSymbol;
    public Sprite munitionSymbol;
    public Sprite explosiveSymbol;
    public Sprite antimatterSymbol;

    /// <summary>
    /// These four are what GetBonusSymbol returns; power, armor and agility symbols are not reached
    /// through it.
    /// </summary>
    public Sprite shieldSymbol;
    public Sprite hullSymbol;
    public Sprite goldSymbol;
    public Sprite fuelSymbol;
    public Sprite powerSymbol;
    public Sprite armorSymbol;
    public Sprite agilitySymbol;

    public Rigidbody popupRigidbody;
    public TextPopup textPopup;
    public ShipDisplay actorDisplay;
    public PhysicMaterial physicsMaterial;
    public ScreenShaker screenShaker;
    public EscapePodAnimator escapePodAnimator;
    public Blast blast;
    public GravityWell gravityWell;
    public ShieldBubble shieldBubble;
    public Thruster afterburnThruster;
    public AudioClip afterburnSound;
    public Ship ship;
    public Pickup pickup;
    public Barrel barrel;
    public Weapon weapon;
    public Model model;
    public Projectile projectile;
    public AreaOfEffect areaOfEffect;
    public LightFX lightFX;
    public ParticleFX particleFXLocal;
    public ParticleFX particleFXWorld;
    public SoundFX soundFX;
    public TrailFX trailFX;
    public EngineGlow engineGlow;
    public Debris debris;
    public Rangefinder rangefinder;
    public Teleporter teleporter;

    public FXOneshot teleportFX;
    public FXFlash flashFX;
    public FXExplosion explosionFX;
    public FXSpawn spawnFX;
    public FXCorona coronaFX;
    public FXFlameTrail flameTrailFX;
    public FXGeneric consumableGlow;

    public Sparks flameSparks;
    public Material lampGlow;
    public Forcefield forcefield;
    public Firewall firewall;
    public Portal portal;
    public Barricade barricade;

    public ParticleSystem secretFX;
    public Alarm alarm;
}
