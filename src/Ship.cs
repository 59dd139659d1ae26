/*
 * Drives one pooled physics ship that can be the player, an enemy, a rival, a boss, a turret or a
 * structure, chosen by ShipData and by class overrides. Create takes an instance from the pool and
 * Init builds its model, effects, weapons, AI and child turret ships. After that, Update runs
 * timers, status effects, regeneration and the hover bobbing of the model, and FixedUpdate runs
 * the force pipeline that fits the class. LateUpdate clears the per-frame buffers and ends any
 * state whose "this frame" flag was not set again: Move, Shield, Cloak, ChargeJump and teleport
 * must be called every frame to stay active. Damage runs ReceiveDamage → ApplyDamage → BeginDie →
 * DoDeathFx → BeginExplode → DoExplode → OnExplosion → StartDeathTimer → Despawn, and OnDespawned
 * resets everything so the instance can be reused.
 */
using DarkTonic.MasterAudio;
using Pathfinding;
using PathologicalGames;
using TALSALIX;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The avatar for the player and the enemies.
/// </summary>
public class Ship : Entity, IHittable
{
  #region Members
  //  Prefabs
  [SerializeField]
  TrailData vaporTrail = null;

  [SerializeField]
  Sparks explosionSparks = null;

  /// <summary>
  /// Glow prefab that InitLights places at each light anchor of the model, tinted with the ship's
  /// fx color.
  /// </summary>
  [SerializeField]
  Glow lightFlare = null;

  [SerializeField]
  DurabilityPresets durabilityPreset = default(DurabilityPresets);

  //  Settings
  private bool _viewerMode = false;
  private bool isFlammable;
  private bool isBurnResistant;
  /// <summary>
  /// Set to 1 by the crash, fireball, blown-away and spin deaths; OnCollisionEnter counts it down,
  /// and when it reaches zero while the ship is Dying the death is forced to Explode.
  /// </summary>
  private int explodeOnTouchCount;
  private OnDeathSpawnParams onDeathSpawnParams;
  private Model model;
  private AudioSource engineSound;

  //  Modifiers
  private ShipModifier shipModifier;
  /// <summary>
  /// The five modifier accumulators are edited in place by LevelUp, the class setup methods, pilot
  /// bonuses, upgrades, cloak and dying behaviours; OnDespawned sets all of them back to default,
  /// so every change lasts until the ship returns to the pool.
  /// </summary>
  private TechModifier techModifier;
  private WeaponModifier weaponModifier;
  private DropModifer dropModifier;
  private AIModifier aiModifier;

  //  Turrets
  public Ship owner;
  /// <summary>
  /// Torque the owner hands on through AddOwnerTorque; ApplyOwnerTorque adds it to rotationForces
  /// in the next FixedUpdate and zeroes it, so a turret turns along with its hull.
  /// </summary>
  private Vector3 torqueBuffer;
  private TurretParams turretParams;
  private List<TurretParams> turrets = new List<TurretParams>();

  //  Physics
  private Vector3 rotationForces = Vector3.zero;
  /// <summary>
  /// Velocity and angular velocity saved when FixedUpdate puts the body to sleep during a pause,
  /// then written back and zeroed on the first unpaused step.
  /// </summary>
  private Vector3 lastVel;
  private Vector3 lastTorque;
  private Vector3 accel;
  /// <summary>
  /// Caps linear and angular speed in LimitForces, limits collision magnitude, and scales knockback
  /// against non-player ships in ApplyDamage.
  /// </summary>
  private const float maxVelocityMag = 40f;
  private const float maxTorqueMag = 9f;
  #endregion

  #region Properties
  /// <summary>
  /// Pool type that Create uses to spawn this prefab.
  /// </summary>
  protected override PoolHelper.Types Pool
  {
    get
    {
      return PoolHelper.Types.Ship;
    }
  }

  public ShipData ShipData { get; private set; }

  /// <summary>
  /// Viewer mode makes Update and LateUpdate return at once and makes FixedUpdate zero the
  /// velocity; the setter also turns the agent and collider off, removes the rangefinder and
  /// detaches hover FX when enabling. OnDespawned always sets it back to false.
  /// </summary>
  public bool ViewerMode
  {
    get
    {
      return _viewerMode;
    }

    set
    {
      _viewerMode = value;
      Agent.enabled = !value;
      Collider.enabled = !value;
      RemoveRangefinder();

      if (value)
      {
        ClearMovementFX();
      }
    }
  }

  public Pilot Pilot { get; private set; }

  public Trigger Trigger { get; private set; }

  public bool IsInvulnerable { get; set; }

  /// <summary>
  /// Stationary ships get a kinematic rigidbody with all constraints frozen, take no knockback in
  /// ApplyDamage, and do not slide in the spin death.
  /// </summary>
  public bool FreezePhysics
  {
    get
    {
      return ShipData.movementType == MovementTypes.Stationary;
    }
  }

  public ShipClasses ShipClass { get; private set; }

  public Transform ModelRoot { get; private set; }

  public Weapon Primary { get; private set; }

  public Weapon Secondary { get; private set; }

  public Weapon OnDeathWeapon { get; private set; }

  public DriveData Drive { get; private set; }

  public ShipModifier ShipModifier
  {
    get
    {
      return shipModifier;
    }
  }

  public TechModifier TechModifier
  {
    get
    {
      return techModifier;
    }
  }

  public WeaponModifier WeaponModifier
  {
    get
    {
      return weaponModifier;
    }
  }

  public DropModifer DropModifier
  {
    get
    {
      return dropModifier;
    }
  }

  public AIModifier AIModifier
  {
    get
    {
      return aiModifier;
    }
  }

  public TerrainModifier TerrainModifier { get; private set; }

  //  Drone
  public Drone Drone { get; private set; } = new Drone();

  //  Consumable
  public ConsumableData Consumable { get; private set; }

  public int Credits { get; private set; }

  public int Keys { get; private set; }

  private int _power;

  /// <summary>
  /// Clamped only from above. With Power at 2, adding 1 leaves 2, and RestoreResources and
  /// OnDespawned set it to 0.
  /// </summary>
  public int Power { get { return _power; } set { _power = Mathf.Min(value, 2); } }

  /// <summary>
  /// Power 0, 1 and 2 give 0, 0.5 and 1; this value drives the "% Power" popup and the pickup
  /// pitch.
  /// </summary>
  public float PowerPercent { get { return MathHelper.FDiv(Power, 2f); } }

  //  Trigger
  private Trigger _triggerDrop = new Trigger();

  public Trigger TriggerDrop
  {
    get
    {
      return _triggerDrop;
    }
  }

  //  Loot
  private List<PickupData> drops = new List<PickupData>(16);

  /// <summary>
  /// Collected upgrades are also added here, so the list holds both loot added from outside and
  /// upgrades picked up; OnDespawned clears it.
  /// </summary>
  public void AddDrop(PickupData prefab)
  {
    drops.Add(prefab);
  }

  /// <summary>
  /// Hands each drop to the callback in insertion order without exposing the list.
  /// </summary>
  public void GetDrops(System.Action<PickupData> action)
  {
    for (int i = 0; i < drops.Count; i++)
    {
      action(drops[i]);
    }
  }

  //  Orbitors
  private List<Orbitor> orbitors = new List<Orbitor>(16);

  public int OrbitorCount { get { return orbitors.Count; } }

  public void GetOrbitors(System.Action<Orbitor> action)
  {
    for (int i = 0; i < orbitors.Count; i++)
    {
      action(orbitors[i]);
    }
  }

  //  Events
  private List<PickupData> pickupBuffer = new List<PickupData>(32);

  /// <summary>
  /// pickupBuffer, killBuffer and buffBuffer are cleared in every LateUpdate, so these getters only
  /// show events from the current frame.
  /// </summary>
  public void GetPickupBuffer(System.Action<PickupData> action)
  {
    for (int i = 0; i < pickupBuffer.Count; i++)
    {
      action(pickupBuffer[i]);
    }
  }

  /// <summary>
  /// Unlike the other buffers, purchases are not cleared in LateUpdate; they wait here until
  /// Teleport spawns them as pickups at the destination, or until despawn.
  /// </summary>
  private List<PickupData> purchaseBuffer = new List<PickupData>(8);

  public void GetPurchases(System.Action<PickupData> action)
  {
    for (int i = 0; i < purchaseBuffer.Count; i++)
    {
      action(purchaseBuffer[i]);
    }
  }

  /// <summary>
  /// ShipClass of each ship this one killed this frame, filled by OnEnemyKilled.
  /// </summary>
  private List<ShipClasses> killBuffer = new List<ShipClasses>(16);

  public void GetKillBuffer(System.Action<ShipClasses> action)
  {
    for (int i = 0; i < killBuffer.Count; i++)
    {
      action(killBuffer[i]);
    }
  }

  /// <summary>
  /// Buff IDs added this frame through AddBuff; cleared in LateUpdate.
  /// </summary>
  private List<int> buffBuffer = new List<int>(16);

  public void GetBuffBuffer(System.Action<int> action)
  {
    for (int i = 0; i < buffBuffer.Count; i++)
    {
      action(buffBuffer[i]);
    }
  }

  public void AddBuff(int id)
  {
    buffBuffer.Add(id);
  }

  /// <summary>
  /// Total damage taken this frame, summed in ApplyDamage (shielded hits excluded) and zeroed in
  /// LateUpdate.
  /// </summary>
  public float DamageBuffer { get; private set; }

  public int LevelBuffer { get; private set; }

  public float DataBuffer { get; private set; }

  /// <summary>
  /// Weapon packet of the hit that moved the ship from Alive to Dying.
  /// </summary>
  public WeaponPacket DeathPacket { get; private set; }

  /// <summary>
  /// Kills with the current primary and secondary. LateUpdate does not clear them; picking up a new
  /// weapon of that class resets its counter, and spawned ships add their kills to the spawner
  /// owner's secondary count.
  /// </summary>
  public int PrimaryKillBuffer { get; private set; }

  public int SecondaryKillBuffer { get; private set; }

  /// <summary>
  /// Reset event buffers.
  /// </summary>
  void ResetEventBuffers()
  {
    // Runs from OnDespawned; besides the per-frame buffers it also clears purchases, the death
    // packet and both kill counters.
    DamageBuffer = 0f;
    pickupBuffer.Clear();
    killBuffer.Clear();
    LevelBuffer = 0;
    DataBuffer = 0f;
    purchaseBuffer.Clear();
    buffBuffer.Clear();
    DeathPacket = default(WeaponPacket);
    PrimaryKillBuffer = 0;
    SecondaryKillBuffer = 0;
  }

  //  Jump
  private bool _canJump;

  /// <summary>
  /// Enabling plays the "Area Clear" computer sound at priority 10. ResetJump sets it false, so a
  /// jump, death or despawn disables jumping until it is granted again.
  /// </summary>
  public bool CanJump
  {
    get
    {
      return _canJump;
    }

    set
    {
      _canJump = value;

      if (value)
      {
        PlayComputerSound("Area Clear", 10);
      }
    }
  }

  /// <summary>
  /// Charge gained per second while ChargeJump is called every frame: at 1.25 the charge reaches 1
  /// in 0.8 s.
  /// </summary>
  float jumpChargeRate = 1.25f;
  /// <summary>
  /// Set by ChargeJump; LateUpdate zeroes the charge and removes the jump FX on any frame where
  /// this stays false.
  /// </summary>
  bool jumpChargedThisFrame;
  FXJump jumpFX;

  public float JumpCharge { get; private set; }

  public bool HasJumped { get; private set; }

  //  Modifiers
  public bool IsShopping { get; set; }

  public bool DroneUsedThisFrame { get; private set; }

  //  Input
  public bool InteractedThisFrame { get; private set; }
  #endregion

  #region Movement Properties
  //  Movement
  public float MoveSpeed
  {
    get
    {
      // Product of base speed, data and ship modifiers, terrain and weapon weight. Example: base
      // 10, data mod 0.2, ship mod 0.1, terrain 1, weight 0.1 → 10 × 1.2 × 1.1 × 1 × 0.9 = 11.88;
      // chilled halves it to 5.94.
      float val = ShipData.movement.moveSpeed * (1f + ShipData.modifier.moveSpeed) * (1f + shipModifier.moveSpeed) * TerrainModifier.moveMod * (1f - WeaponWeightMod);

      if (IsChilled)
      {
        val *= 0.5f;
      }

      return val;
    }
  }

  public float MoveDecell
  {
    get
    {
      // Deceleration drops to one eighth while frozen, so a frozen ship keeps sliding on the
      // velocity it had.
      float val = ShipData.movement.moveDecel * (1f + shipModifier.moveDecell) * TerrainModifier.decellMod;

      if (IsFrozen)
      {
        val *= 0.125f;
      }

      return val;
    }
  }

  //  Turning
  public float TurnSpeed
  {
    get
    {
      // Same scheme as MoveSpeed but without the chill penalty; the chill slows turning through
      // TurnAccell instead.
      float val = ShipData.movement.turnSpeed * (1f + ShipData.modifier.turnSpeed) * (1f + shipModifier.turnSpeed) * TerrainModifier.turnMod * (1f - WeaponWeightMod);
      return val;
    }
  }

  public float TurnDecell
  {
    get
    {
      float val = ShipData.movement.turnDecel * (1f + shipModifier.turnDecell) * TerrainModifier.decellMod;

      if (IsFrozen)
      {
        val *= 0.125f;
      }

      return val;
    }
  }

  public float TurnAccell
  {
    get
    {
      // Scales how much torque each TurnTowards call adds; chilled ships build turn speed at half
      // rate.
      float val = ShipData.movement.turnAccel * (1f + shipModifier.turnAccell) * TerrainModifier.accellMod;

      if (IsChilled)
      {
        val *= 0.5f;
      }

      return val;
    }
  }

  public float WeaponWeightMod
  {
    get
    {
      // Each weapon adds one tenth of its weight value, and weightReduction (clamped to at most 1)
      // cuts the total. Example: weights 2 and 1 → 0.3; with reduction 0.5 → 0.15, which lowers
      // MoveSpeed and TurnSpeed by 15% and raises AfterburnCost by 15%.
      float weight = 0f;

      if (Primary && Primary.WeaponData.weaponWeight)
      {
        weight += Primary.WeaponData.weaponWeight.value * 0.1f;
      }

      if (Secondary && Secondary.WeaponData.weaponWeight)
      {
        weight += Secondary.WeaponData.weaponWeight.value * 0.1f;
      }

      weight *= 1f - Mathf.Min(1f, shipModifier.weightReduction);

      return weight;
    }
  }
  #endregion

  #region Combat Properties

  public bool IsSpawn { get; set; }

  public bool IsPenetrable
  {
    get
    {
      return true;
    }
  }

  public bool CanFire
  {
    get
    {
      return !IsFrozen;
    }
  }

  public float ConvertResistance
  {
    get
    {
      // Used by Convert as (1 − resistance): a value of 1 gives a zero duration, so those classes
      // cannot be converted, and Elite conversions last half as long.
      switch (ShipClass)
      {
        case ShipClasses.Player:
          return 1f;
        case ShipClasses.Common:
          return 0f;
        case ShipClasses.Elite:
          return 0.5f;
        case ShipClasses.Boss:
          return 1f;
        case ShipClasses.Rival:
          return 1f;
        case ShipClasses.Structure:
          return 1f;
        default:
          return 0f;
      }
    }
  }

  #endregion

  #region Transform Properties
  public Quaternion Rotation
  {
    get
    {
      return rigidbody.rotation;
    }
  }

  public float EmissionIntensity
  {
    get
    {
      // Multiplier for emission color: 1.5 by default, 2.25 for Elite, 3 for Boss and Rival. Set
      // the class before calling SetEmissionColor to get the matching intensity.
      float val = 1.5f;

      switch (ShipClass)
      {
        case ShipClasses.Elite:
          val *= 1.5f;
          break;
        case ShipClasses.Boss:
          val *= 2f;
          break;
        case ShipClasses.Rival:
          val *= 2f;
          break;
      }

      return val;
    }
  }
  #endregion

  #region Level Properties

  public int Level { get; private set; }
  #endregion

  #region Room
  public bool UseCheapFX
  {
    get
    {
      // Structures use cheaper FX.
      return (ShipClass == ShipClasses.Structure);
    }
  }

  public bool UseDamageMaterial
  {
    get
    {
      return (ShipClass == ShipClasses.Player);
    }
  }
  #endregion

  #region Noise

  /// <summary>
  /// MakeNoise raises _noiseBuffer to the loudest radius asked for; ApplyNoise in LateUpdate copies
  /// it to _noiseRadius and then decays it, so NoiseRadius lags the buffer by one frame.
  /// </summary>
  private float _noiseBuffer = 0f;
  private float _noiseRadius = 0f;
  public float NoiseRadius { get { return _noiseRadius; } }
  #endregion

  #region Room

  private Room nextRoom;
  private Room _room;
  /// <summary>
  /// Moves the ship's registration from the old room to the new one and sets the same room on every
  /// turret, so turrets never track rooms on their own.
  /// </summary>
  public Room Room
  {
    get
    {
      return _room;
    }

    private set
    {
      if (_room)
      {
        _room.UnregisterEntity(this);
      }

      _room = value;

      if (_room)
      {
        _room.RegisterEntity(this);
      }

      //  Sync with turret
      foreach (AIShip turret in Turrets)
      {
        turret.Ship.Room = value;
      }
    }
  }
  #endregion

  #region Ship States
  private StateTypes _state = StateTypes.Alive;

  public StateTypes State
  {
    get
    {
      return _state;
    }

    private set
    {
      _state = value;
    }
  }
  #endregion

  #region Physics
  /// <summary>
  /// Turrets keep a fixed position and may only yaw; stationary ships freeze everything; all other
  /// ships move on the XZ plane and turn only around Y.
  /// </summary>
  private RigidbodyConstraints PhysicsConstraints
  {
    get
    {
      if (ShipClass == ShipClasses.Turret)
      {
        return RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
      }
      else if (FreezePhysics)
      {
        return RigidbodyConstraints.FreezeAll;
      }

      return RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
    }
  }
  #endregion

  #region Turret Properties
  /// <summary>
  /// Turrets are stored as their AIShip components; the turret ship is reached through AIShip.Ship.
  /// </summary>
  private List<AIShip> _turrets = new List<AIShip>();

  public List<AIShip> Turrets
  {
    get
    {
      return _turrets;
    }
  }
  #endregion

  #region Projectiles Targeting
  /// <summary>
  /// Mines register themselves during the frame and the set is cleared in LateUpdate. The closest
  /// mine and its distance are updated as each one registers, not recomputed.
  /// </summary>
  private HashSet<Projectile> _nearbyMines = new HashSet<Projectile>();

  public HashSet<Projectile> NearbyMines
  {
    get
    {
      return _nearbyMines;
    }
  }

  private Projectile _closestMine = null;

  public Projectile ClosestMine
  {
    get
    {
      return _closestMine;
    }

    private set
    {
      _closestMine = value;
    }
  }

  /// <summary>
  /// A value of -1 means no mine has registered this frame; the first registration always wins
  /// against it.
  /// </summary>
  private float _closestMineDistance = -1f;

  public float ClosestMineDistance
  {
    get
    {
      return _closestMineDistance;
    }

    private set
    {
      _closestMineDistance = value;
    }
  }

  /// <summary>
  /// Holds projectile IDs, so the same projectile registering twice is stored once.
  /// </summary>
  private HashSet<int> _incomingHomingProjectiles = new HashSet<int>();

  public HashSet<int> IncomingHomingProjectiles
  {
    get
    {
      return _incomingHomingProjectiles;
    }
  }

  private Projectile _closestHomingProjectile = null;

  public Projectile ClosestHomingProjectile
  {
    get
    {
      return _closestHomingProjectile;
    }

    private set
    {
      _closestHomingProjectile = value;
    }
  }

  private float _closestHomingProjectileDistance = -1f;

  public float ClosestHomingProjectileDistance
  {
    get
    {
      return _closestHomingProjectileDistance;
    }

    private set
    {
      _closestHomingProjectileDistance = value;
    }
  }

  /// <summary>
  /// IDs of enemy-team projectiles flagged as dangerous this frame; DangerWarning reads the count.
  /// </summary>
  private HashSet<int> _warningProjectiles = new HashSet<int>();

  public HashSet<int> IncomingDangerProjectiles
  {
    get
    {
      return _warningProjectiles;
    }
  }
  #endregion

  #region Weapon Targeting
  private WeaponFire _lastTargetingEvent = new WeaponFire();

  public WeaponFire LastTargetingEvent
  {
    get
    {
      return _lastTargetingEvent;
    }

    private set
    {
      _lastTargetingEvent = value;
    }
  }

  /// <summary>
  /// Cloaked, inactive and structure ships cannot be homed on; mines skip the cloak check.
  /// </summary>
  public bool IsValidHomingTarget
  {
    get
    {
      if (IsCloaked)
      {
        return false;
      }

      if (!gameObject.activeSelf)
      {
        return false;
      }

      if (ShipClass == ShipClasses.Structure)
      {
        return false;
      }

      return true;
    }
  }

  public bool IsValidMineTarget
  {
    get
    {
      if (!gameObject.activeSelf)
      {
        return false;
      }

      if (ShipClass == ShipClasses.Structure)
      {
        return false;
      }

      return true;
    }
  }
  #endregion

  #region Durability
  public float MaxHull
  {
    get
    {
      // Flat bonus first, then both multipliers. Example: hull 100, bonus 50, data mod 0, ship mod
      // 0.25 → 150 × 1 × 1.25 = 187.5.
      return (ShipData.hull.value + shipModifier.maxHullBonus) * (1f + ShipData.modifier.maxHullMod) * (1f + shipModifier.maxHullMod);
    }
  }

  private float _hull = 0f;
  public float Hull
  {
    get
    {
      return _hull;
    }

    set
    {
      // The clamp pins hull at exactly 0 on overkill, which is the condition ApplyDamage checks
      // for a kill, and it stops repairs from going past max.
      _hull = Mathf.Clamp(value, 0f, MaxHull);
    }
  }

  public float MaxMatter
  {
    get
    {
      // With no energy data the ship has zero matter capacity.
      if (ShipData.energy)
      {
        return ShipData.energy.value * (1f + ShipData.modifier.maxEnergyMod) * (1f + shipModifier.maxEnergyMod) + shipModifier.maxEnergyBonus;
      }
      else
      {
        return 0f;
      }
    }
  }

  public float MatterRegenRate
  {
    get
    {
      if (ShipData.energyRegen)
      {
        // Base regen scaled by the modifier, plus a flat bonus.
        float val = ShipData.energyRegen.value * (1f + shipModifier.energyRegenRateMod) + shipModifier.energyRegenRateBonus;

        if (ShipClass == ShipClasses.Player)
        {
          // Player regen falls by up to 30% at low power: Power 0 → ×0.7, Power 1 → ×0.85, Power 2
          // → ×1; a base of 10 at Power 0 gives 7 per second.
          val *= 1f - (0.3f * (float)(2 - Power) / 2f);
        }

        return val;
      }
      else
      {
        return 0f;
      }
    }
  }

  float _matter = 0f;
  public float Matter
  {
    get
    {
      return _matter;
    }

    set { _matter = Mathf.Clamp(value, 0f, MaxMatter); }
  }

  public float MatterPercent
  {
    get
    {
      return Matter / MaxMatter;
    }
  }
  #endregion

  #region Damage Properties
  float lastDamagedByEnemyTime = 0f;

  public float TimeSinceDamagedByEnemy
  {
    get
    {
      // Turrets report their owner's timer, so damage to the hull counts for the whole assembly.
      if (owner)
      {
        return owner.TimeSinceDamagedByEnemy;
      }

      return Time.time - lastDamagedByEnemyTime;
    }
  }

  /// <summary>
  /// Updated by any damage from any team; RegenerateHull waits 4 s after it.
  /// </summary>
  float lastDamagedTime = 0f;

  public float TimeSinceDamaged
  {
    get { return Time.time - lastDamagedTime; }
  }
  #endregion

  #region Colors

  public ShipColors ShipColors { get; private set; }
  #endregion

  #region Combat Events

  /// <summary>
  /// Counts down in Update; Stun keeps the longer of the running and the new duration, so stuns do
  /// not stack.
  /// </summary>
  float stunTimer = 0f;

  public bool IsStunned
  {
    get { return stunTimer > 0f; }
  }

  float disarmTimer = 0f;

  public bool IsDisarmed
  {
    get { return disarmTimer > 0f; }
  }

  /// <summary>
  /// Unit yaw direction set by Blind for non-player, non-rival ships; UpdateBlind spins the ship
  /// along it.
  /// </summary>
  Vector3 blindTorque;
  float blindTimer = 0f;
  public bool IsBlinded { get { return blindTimer > 0f; } }
  /// <summary>
  /// Raised by ApplyExplosionFlash and kept while it is refreshed every frame; LateUpdate drops it
  /// one frame after it stops.
  /// </summary>
  public bool ExplosionFlash { get; private set; }
  bool explosionFlashThisFrame = false;
  public float ExplosionFlashIntensity { get; private set; }
  /// <summary>
  /// Seconds of conversion left; UpdateConvert counts it down and calls Deconvert at zero.
  /// </summary>
  public float ConvertTimer { get; private set; }
  public bool IsHacked { get { return ConvertTimer > 0f; } }
  /// <summary>
  /// ID of the fire entity attached to this ship; -1 means none, and IsBurning resets a stale ID to
  /// -1.
  /// </summary>
  private int _fireID = -1;
  public int FireID { get { return _fireID; } private set { _fireID = value; } }
  private ParticleSystem shockFx;
  private float _shockTimer;
  public float ShockTimer
  {
    get
    {
      return _shockTimer;
    }

    private set
    {
      _shockTimer = Mathf.Max(0f, value);
    }
  }

  /// <summary>
  /// Turrets report their owner's shock state; otherwise the ship is shocked while ShockTimer is
  /// positive, and Move ignores input while shocked.
  /// </summary>
  public bool IsShocked
  {
    get
    {
      if (owner)
      {
        return owner.IsShocked;
      }

      return ShockTimer > 0f;
    }
  }

  public WeaponPacket LastWeaponPacket { get; private set; }

  public ImpactPacket LastImpactPacket { get; private set; }

  private bool reflectsAttacks = false;

  public bool ReflectsAttacks
  {
    get
    {
      return reflectsAttacks;
    }
  }

  /// <summary>
  /// Seconds alive since the last ResetLocals; compared with spawnLifetime in Update.
  /// </summary>
  public float Lifetime { get; private set; }
  #endregion

  #region Spawn Properties
  /// <summary>
  /// Entity ID of the weapon that spawned this ship, used to credit kills and report death; -1
  /// after despawn.
  /// </summary>
  int spawnOwnerID;
  float spawnLifetime;
  #endregion

  #region Team
  /// <summary>
  /// Team before the first conversion; repeated conversions keep the original so Deconvert can
  /// restore it.
  /// </summary>
  private short preConvertTeam;

  private short _team;
  //  Team
  public short Team
  {
    get
    {
      return _team;
    }

    // Every turret gets the new team too, so conversion or team changes apply to the whole
    // assembly.
    set
    {
      _team = value;

      foreach (AIShip turret in Turrets)
      {
        turret.Ship.Team = Team;
      }
    }
  }
  #endregion

  #region AI Properties
  private AIShip _ai;

  public TALSALIX.Agent Agent { get; private set; }

  public Seeker Seeker { get; private set; }

  /// <summary>
  /// Returns null while the AIShip component is disabled, so "if (AI)" means AI-controlled. Init
  /// enables it only when AI data exists, which leaves player ships with a null AI.
  /// </summary>
  public AIShip AI
  {
    get
    {
      if (_ai.enabled)
      {
        return _ai;
      }
      else
      {
        return null;
      }
    }

    private set
    {
      _ai = value;
    }
  }
  #endregion

  #region Physics Properties
  //  Physics
  private Vector3 _externalTorque = Vector3.zero;

  /// <summary>
  /// Summed by AddExternalTorque. Normal steps zero it in ApplyExternalForces, because the same
  /// torque has already gone into rotationForces; in fireball mode it is added to the spin.
  /// </summary>
  public Vector3 ExternalTorque
  {
    get
    {
      return _externalTorque;
    }

    private set
    {
      _externalTorque = value;
    }
  }

  /// <summary>
  /// Summed by AddExternalForce and applied once as a VelocityChange in the next FixedUpdate, then
  /// cleared. In fireball mode it is not cleared and sets the velocity directly.
  /// </summary>
  private Vector3 _externalVelocity = Vector3.zero;

  public Vector3 ExternalVelocity
  {
    get
    {
      return _externalVelocity;
    }

    private set
    {
      _externalVelocity = value;
    }
  }

  private Rigidbody rigidbody;

  public Vector3 Velocity { get { return rigidbody.velocity; } }

  public Vector3 LocalVelocity { get { return transform.InverseTransformDirection(rigidbody.velocity); } }

  public Vector3 LastVelocity { get; private set; }

  public Vector3 FXVelocity { get { return Vector3.ClampMagnitude(rigidbody.velocity, dashCost); } }

  public Vector3 AngularVelocity { get { return rigidbody.angularVelocity; } }

  public float Mass { get { return rigidbody.mass; } }
  #endregion

  #region Health Bar Properties
  public float TotalMaxHealth
  {
    get
    {
      return MaxHull;
    }
  }

  public float TotalHealth
  {
    get
    {
      return Hull;
    }
  }

  public float HullPercent
  {
    get
    {
      return Hull / MaxHull;
    }
  }

  private float deltaDamage = 0f;
  /// <summary>
  /// The player hull crossing down through 33% triggers the "HULL CRITICAL" warning in ApplyDamage.
  /// </summary>
  public const float hullCriticalThreshold = 0.33f;
  public const float shieldCriticalThreshold = 0.25f;
  public const float energyCriticalThreshold = 0.15f;

  /// <summary>
  /// Recent damage as a fraction of max hull. It decays by 30% of max hull per second and chooses
  /// the death type and how far debris scatters downward.
  /// </summary>
  public float DeltaDamagePercent { get { return deltaDamage / MaxHull; } }
  #endregion

  #region Size Properties
  public SphereCollider Collider { get; private set; }

  public float CollisionRadius
  {
    get
    {
      // Sphere radius times the largest axis scale. Example: radius 1.2 with scale (1, 2, 1) →
      // 2.4.
      return Collider.radius * Mathf.Max(transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }
  }
  #endregion

  #region Init / Reset

  /// <summary>
  /// Creates a ship in the scene.
  /// </summary>
  public static Ship Create(ShipData shipData, Vector3 position, Quaternion rotation, short team, ShipColors overrideColors = null, AIData aiData = null, ShipClasses classOverride = ShipClasses.Ignore)
  {
    // Only logs; execution goes on and fails on the first access to shipData.
    if (!shipData)
    {
      Debug.LogError("Ship data is null");
    }

    ShipColors colors = (overrideColors) ? overrideColors : shipData.shipColors;

    // Every ship, whatever its data, comes from the same shared prefab and pool; the data is
    // applied afterwards by Init.
    Ship prefab = Singleton<SharedAssets>.Instance.fx.ship;
    Ship ship = PoolHelper.Get(prefab.Pool).Spawn(prefab.transform, position, rotation).GetComponent<Ship>();

    // Team is set before Init, so turrets built in Init take the same team and the Team setter
    // runs while the turret list is still empty.
    ship.Team = team;
    ship.Init(shipData, colors, aiData, classOverride);

    return ship;
  }

  private void Init(ShipData sd, ShipColors colors, AIData aiData = null, ShipClasses classOverride = ShipClasses.Ignore)
  {
    // Moves the rigidbody to the transform position the pool gave, so physics does not start from
    // where the instance was last used.
    rigidbody.MovePosition(transform.position);

    name = sd.name;
    ShipData = sd;

    // ShipClasses.Ignore means "use the class from the data".
    ShipClass = (classOverride == ShipClasses.Ignore) ? sd.shipClass : classOverride;
    // Applies the data level before anything reads MaxHull; the hull percent kept by LevelUp is
    // irrelevant here because RestoreResources fills hull and matter at the end of Init.
    LevelUp(sd.level);

    if (ShipClass != ShipClasses.Player)
    {
      // Enemy projectiles turn 0.75 slower; this goes into weaponModifier, which OnDespawned
      // resets, so it applies once per spawn.
      weaponModifier.projectileTurnSpeed += -0.75f;
    }

    ShipColors = colors;

    // Order matters: the model must exist before colors and FX are attached to ModelRoot, and
    // UpdateFXScale and UpdateHoverHeight read its bounds.
    if (sd.modelData)
    {
      Collider.radius = sd.modelData.collisionRadius;
      Collider.sharedMaterial = sd.physicsMaterial;
      LoadModel(sd.modelData);
      SetModelColors(ShipColors.primary.Color, ShipColors.fx.Color);
      EngineScale = 1f;
      InitFX();
      UpdateFXScale();
      UpdateHoverHeight();
    }
    else
    {
      // Without a model the collider shrinks to nothing and no model, FX or hover height is set
      // up.
      Collider.radius = 0f;
    }

    gameObject.layer = LayerHelper.ship;
    // Constraints and kinematic state depend on the class and movement type, so they are set only
    // after ShipClass is known.
    rigidbody.constraints = PhysicsConstraints;
    rigidbody.isKinematic = FreezePhysics;

    // Starts on path terrain until UpdateTerrainModifier finds the real node under the ship.
    TerrainModifier = global::TerrainModifier.Get((uint)Terrain.Path);

    ResetSeekerTags();
    AddPathBlocking();
    LoadEngineSound();
    InitEmote();

    //  Create weapons
    if (sd.primary)
    {
      Primary = Weapon.Create(sd.primary, this);
    }

    if (sd.secondary)
    {
      Secondary = Weapon.Create(sd.secondary, this);
    }

    if (sd.onDeathWeapon)
    {
      OnDeathWeapon = Weapon.Create(sd.onDeathWeapon, this);
    }

    Drive = sd.drive;

    //  Create AI
    if (aiData == null)
    {
      aiData = sd.aiData;
    }

    // The AI component is enabled only when AI data came from the argument or from the ship data.
    _ai.enabled = (aiData != null);

    if (aiData)
    {
      AI.Init(aiData);
    }

    //  Misc states
    State = StateTypes.Alive;
    // Fills hull and matter after all level modifiers are in place and sets Power to 0.
    RestoreResources();

    if (ShipClass == ShipClasses.Player)
    {
      AddRangefinder();
      // Players collect pickups within 2.5 collision radii: radius 1 → 2.5 units. The detector
      // stays inactive for every other class.
      pickupDetector.Init(CollisionRadius * 2.5f, OnPickupDetected);
      pickupDetector.gameObject.SetActive(true);
    }

    //  Turrets
    foreach (TurretParams tp in ShipData.turrets)
    {
      // Each turret is a full Ship from the pool, placed at its offset in model space with the
      // same team and colors; Init(this, tp) links it to this hull and RegisterTurret stores its
      // AI.
      Ship turret = Create(tp.prefab, ModelRoot.TransformPoint(tp.offset), transform.rotation, Team, ShipColors, null, ShipClasses.Ignore);
      turret.Init(this, tp);
      RegisterTurret(turret);
    }
  }
  #endregion

  #region ModelEvent
  /// <summary>
  /// Measures the model's bounds in an unrotated frame by briefly zeroing the rotation, then
  /// derives FX scale and size. Example: extents (1, 0.5, 2) → magnitude ≈ 2.29 → FXScale ≈ 0.92,
  /// Size = (2, 1, 4).
  /// </summary>
  private void UpdateFXScale()
  {
    Quaternion rot = transform.rotation;
    transform.rotation = Quaternion.Euler(0f, 0f, 0f);
    boundsBuffer.center = transform.position;
    boundsBuffer.size = Vector3.zero;
    boundsBuffer.Encapsulate(model.WorldBounds);
    Vector3 center = boundsBuffer.center - transform.position;
    boundsBuffer.center = center;
    transform.rotation = rot;
    FXScale = boundsBuffer.extents.magnitude / 2.5f;
    Size = boundsBuffer.extents * 2f;
  }

  /// <summary>
  /// Static scratch bounds shared by all ships; only UpdateFXScale uses it.
  /// </summary>
  private static Bounds boundsBuffer;
  #endregion

  #region Pathfinding
  /// <summary>
  /// Only stationary ships change pathing: a cube of LevelScale around the position is marked
  /// blocked. RemovePathBlocking undoes it from OnDespawned using the current position, which for a
  /// stationary ship has not changed.
  /// </summary>
  void AddPathBlocking()
  {
    if (ShipData.movementType != MovementTypes.Stationary)
    {
      return;
    }

    PathingHelper.ModifyPathing(transform.position, Singleton<LevelGenerator>.Instance.LevelScale * Vector3.one, true);
  }

  void RemovePathBlocking()
  {
    if (ShipData.movementType != MovementTypes.Stationary)
    {
      return;
    }

    PathingHelper.ModifyPathing(transform.position, Singleton<LevelGenerator>.Instance.LevelScale * Vector3.one, false);
  }

  /// <summary>
  /// Adds the components once per pooled instance; Init configures them for each spawn.
  /// </summary>
  private void Awake()
  {
    Seeker = gameObject.AddComponent<Seeker>();
    Agent = gameObject.AddComponent<TALSALIX.Agent>();
    AI = gameObject.AddComponent<AIShip>();
    Trigger = new Trigger();

    gameObject.layer = LayerHelper.ship;
    Collider = gameObject.AddComponent<SphereCollider>();
    rigidbody = gameObject.AddComponent<Rigidbody>();
    // Drag is zero and gravity off because deceleration is done by hand in DecayForces and
    // InertialRotation.
    rigidbody.drag = 0f;
    rigidbody.angularDrag = 0f;
    rigidbody.useGravity = false;
    rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
    rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

    // Non-player mass grows with collision radius by movement type: radius 2 gives 1.5 for hover,
    // 6 for ground and 10 for stationary; players use a fixed 0.8.
    if (ShipClass != ShipClasses.Player)
    {
      switch (movementType)
      {
        case MovementTypes.Hover:
          rigidbody.mass = CollisionRadius * 0.75f;
          break;
        case MovementTypes.Ground:
          rigidbody.mass = CollisionRadius * 3f;
          break;
        case MovementTypes.Stationary:
          rigidbody.mass = CollisionRadius * 5f;
          break;
      }
    }
    else
    {
      rigidbody.mass = 0.8f;
    }

    //  Pickup Detector
    pickupDetector = new GameObject("Pickup Detector").AddComponent<PickupDetector>();
    pickupDetector.transform.SetParent(transform, false);
    // The detector stays inactive until Init switches it on for a player ship.
    pickupDetector.gameObject.SetActive(false);

    InitEngineSound();
  }

  private void ResetSeekerTags()
  {
    // Traversable tags form a bitmask: every ship gets the same base set, and hover ships add one
    // more bit so paths can cross that terrain.
    Seeker.traversableTags = 8 + 16 + 32;
    MovementTypes ct = ShipData.movementType;

    switch (ct)
    {
      case (MovementTypes.Hover):
        Seeker.traversableTags |= 256;
        break;
      case (MovementTypes.Ground):
        break;
    }
  }
  #endregion

  #region Combat Events
  void OnEnemyDamaged()
  {

  }

  /// <summary>
  /// Called by BeginDie on the ship that fired the killing shot.
  /// </summary>
  void OnEnemyKilled(WeaponClass weaponClass, ShipClasses shipClass)
  {
    switch (weaponClass)
    {
      case WeaponClass.Primary:
        PrimaryKillBuffer++;
        break;
      case WeaponClass.Secondary:
        SecondaryKillBuffer++;
        break;
    }

    killBuffer.Add(shipClass);
    // Refunds a fraction of max matter per kill: matterOnKill 0.1 with MaxMatter 100 → +10.
    Matter += ShipModifier.matterOnKill * MaxMatter;

    // A spawned ship's kill also counts as a secondary kill for the owner of the weapon that
    // spawned it.
    if (IsSpawn)
    {
      Weapon spawner = Entity.Get(spawnOwnerID) as Weapon;

      if (spawner)
      {
        spawner.Owner.SecondaryKillBuffer++;
      }
    }
  }
  #endregion

  #region Weapons

  /// <summary>
  /// Replaces the weapon in the slot that matches the weapon class. The player's old weapon drops
  /// as a pickup and other ships despawn theirs; data of any other class is ignored.
  /// </summary>
  public void AddWeapon(WeaponData wd)
  {
    if (wd.weaponClass == WeaponClass.Primary)
    {
      if (Primary)
      {
        if (ShipClass == ShipClasses.Player)
        {
          DropWeapon(Primary);
        }
        else
        {
          RemoveWeapon(Primary);
        }
      }

      Primary = Weapon.Create(wd, this);
    }
    else if (wd.weaponClass == WeaponClass.Secondary)
    {
      if (Secondary)
      {
        if (ShipClass == ShipClasses.Player)
        {
          DropWeapon(Secondary);
        }
        else
        {
          RemoveWeapon(Secondary);
        }
      }

      Secondary = Weapon.Create(wd, this);
    }
  }

  void RemoveWeapon(Weapon w)
  {
    if (w.WeaponData.weaponClass == WeaponClass.Primary)
    {
      Primary = null;
    }
    else if (w.WeaponData.weaponClass == WeaponClass.Secondary)
    {
      Secondary = null;
    }

    w.Despawn();
  }

  void DropWeapon(Weapon w)
  {
    Pickup p = Pickup.Create(w.WeaponData, transform.position, null);
    // Throws the pickup forward at a velocity change of 6.6 and locks it for 2.5 s, so the player
    // cannot collect it again at once.
    p.Rigidbody.AddForce(transform.forward * 3.3f * 2f, ForceMode.VelocityChange);
    p.PickupLock = 2.5f;
    RemoveWeapon(w);
  }

  /// <summary>
  /// The on-death weapon is despawned directly because RemoveWeapon only clears the primary and
  /// secondary slots.
  /// </summary>
  private void ResetWeapons()
  {
    if (Primary)
    {
      RemoveWeapon(Primary);
    }

    if (Secondary)
    {
      RemoveWeapon(Secondary);
    }

    if (OnDeathWeapon)
    {
      OnDeathWeapon.Despawn();
      OnDeathWeapon = null;
    }
  }
  #endregion

  #region Modifiers

  /// <summary>
  /// Non-positive counts do nothing. LevelBuffer counts calls, not levels, so LevelUp(3) adds 3 to
  /// Level but 1 to LevelBuffer.
  /// </summary>
  public void LevelUp(int count = 1)
  {
    if (count <= 0)
    {
      return;
    }

    Level += count;
    LevelBuffer++;
    // The hull percent is kept across the max-hull change: 50/100 hull with +0.25 maxHullMod
    // becomes 62.5/125.
    float hullPercent = HullPercent;

    // Enemies also gain turn speed and AI prediction and think rate. Players gain no turn speed,
    // but their matter is refilled.
    if (ShipClass != ShipClasses.Player)
    {
      shipModifier.maxHullMod += 0.25f * count;
      Hull = MaxHull * hullPercent;

      shipModifier.moveSpeed += 0.0165f * count;
      shipModifier.turnSpeed += 0.0165f * count;

      shipModifier.maxEnergyMod += 0.25f * count;
      shipModifier.energyRegenRateMod += 0.25f * count;

      aiModifier.predictionBonus += 0.05f;
      aiModifier.thinkRate += 0.05f;
    }
    else
    {
      shipModifier.maxHullMod += 0.25f * count;
      Hull = MaxHull * hullPercent;

      shipModifier.maxEnergyMod += 0.25f * count;
      shipModifier.energyRegenRateMod += 0.25f * count;

      shipModifier.moveSpeed += 0.0165f * count;
      Matter = MaxMatter;
    }

    // Only the player gets the level-up flash, shockwave, sound and popup.
    if (ShipClass == ShipClasses.Player && count > 0)
    {
      FXFlash.Create(transform.position, Vector3.up, transform, 8f, Colors.PickupConsumeable.Color);
      FXShockwave.Create(transform.position, 16f, 0.5f, Colors.PickupConsumeable.Color.SetAlpha(0.75f));
      MasterAudio.PlaySoundAndForget("Power Increased");
      TextPopup.DoLevelUpPopup(transform, new LevelUpPacket((uint)Level, string.Empty));
    }
  }
  #endregion

  #region Weapons / Modifiers
  public void AddShipModifier(ShipModifier modifier)
  {
    shipModifier.Add(modifier);
  }

  /// <summary>
  /// Subtract reverses Add, so a modifier is removed only by passing the same values that were
  /// added.
  /// </summary>
  public void RemoveShipModifier(ShipModifier modifier)
  {
    shipModifier.Subtract(modifier);
  }

  public void AddTechModifier(TechModifier modifier)
  {
    techModifier.Add(modifier);
  }

  public void AddWeaponModifier(WeaponModifier modifier)
  {
    weaponModifier.Add(modifier);
  }
  public void RemoveWeaponModifier(WeaponModifier modifier)
  {
    weaponModifier.Subtract(modifier);
  }
  #endregion

  #region Update / Fixed Update

  /// <summary>
  /// Order in each frame: death timers, damage decay and lifetime; then spawn expiry and status
  /// timers; then regeneration, warnings and status effects; and last the hover motion of the model
  /// for hover ships.
  /// </summary>
  private void Update()
  {
    if (GameManager.IsPaused || ViewerMode)
    {
      return;
    }

    DeathUpdate();
    DeltaDamageDecay();
    Lifetime += Time.deltaTime;

    // spawnLifetime 0 means unlimited; a timed spawn kills itself once Lifetime passes it.
    if (spawnLifetime > 0f && Lifetime >= spawnLifetime)
    {
      KillSelf();
    }

    if (stunTimer > 0f)
    {
      stunTimer -= Time.deltaTime;
    }

    if (disarmTimer > 0f)
    {
      disarmTimer -= Time.deltaTime;
    }

    if (blindTimer > 0f)
    {
      blindTimer -= Time.deltaTime;
    }

    UpdateConvert();

    RegenerateEnergy();
    RegenerateHull();
    UpdateComputerSound();
    UpdateOrbitors();
    HomingWarning();
    DangerWarning();
    UpdateFreeze();
    UpdateBlind();
    UpdateAutoRepair();

    // A stunned AI whose charged primary already holds some charge keeps charging it each frame.
    if (AI && IsStunned && Primary && Primary.WeaponData.weaponFlags.charged && Primary.Charge > 0f)
    {
      Primary.ChargeUp();
    }

    // Hover motion only offsets and tilts ModelRoot in Update; the rigidbody is moved in
    // FixedUpdate.
    switch (ShipData.movementType)
    {
      case MovementTypes.Hover:
        UpdateHoverVelocity();
        UpdateHoverTorque();
        HoverLeaning();
        break;
    }

    // In fireball mode the screen shakes a little every frame around the ship.
    if (FireballMode)
    {
      ScreenShaker.DoShake(transform.position, new ScreenShakeParams(20f, Time.deltaTime, 0.8f));
    }
  }

  /// <summary>
  /// During a pause the body is put to sleep with its velocities saved, and the first unpaused step
  /// restores them. After that, every class gets terrain and rotation updates, and each class
  /// branch runs its own force pipeline.
  /// </summary>
  private void FixedUpdate()
  {
    if (ViewerMode)
    {
      rigidbody.velocity = Vector3.zero;
      return;
    }

    if (GameManager.IsPaused)
    {
      if (!rigidbody.IsSleeping())
      {
        lastVel = rigidbody.velocity;
        lastTorque = rigidbody.angularVelocity;
        rigidbody.Sleep();
      }

      return;
    }

    if (rigidbody.IsSleeping())
    {
      rigidbody.WakeUp();
      rigidbody.velocity = lastVel;
      rigidbody.angularVelocity = lastTorque;
      lastVel = lastTorque = Vector3.zero;
    }

    UpdateTerrainModifier();

    // Every class turns through rotationForces, so turrets and structures also coast to a stop.
    InertialRotation(ref rotationForces, rigidbody, TurnSpeed, TurnDecell);

    DeathFixedUpdate();

    AttractPickups();

    // Structures take external pushes but ignore strafe and dodge.
    if (ShipClass == ShipClasses.Structure)
    {
      ApplyExternalForces();
      DecayForces();
      LimitForces();
    }
    else if (ShipClass == ShipClasses.Turret)
    {
      // Turrets take torque from their owner, and their position is snapped each step to the
      // owner's model at the turret offset.
      ApplyOwnerTorque();
      ApplyExternalForces();
      DecayForces();
      LimitForces();
      transform.position = owner.ModelRoot.TransformPoint(turretParams.offset);
    }
    else if (FireballMode)
    {
      // ExternalVelocity is not cleared in this branch, so the ship keeps the velocity it had when
      // fireball mode began (capped at 30) plus any later pushes.
      rigidbody.velocity = Vector3.ClampMagnitude(ExternalVelocity, 30f);
      // A fixed tumble rate, decayed by TurnDecell, plus any external torque, written straight
      // into angular velocity; the torque is consumed here.
      Vector3 spinRate = MathHelper.Decelerate(new Vector3(70f, 240f, 45f) * 2f * Time.deltaTime, TurnDecell, Time.deltaTime);
      spinRate += ExternalTorque;
      ExternalTorque = Vector3.zero;
      rigidbody.angularVelocity = spinRate;
    }
    else
    {
      // Order: impulses from hits, then strafe and dodge acceleration, then manual deceleration,
      // then the speed cap.
      ApplyExternalForces();
      ApplyStrafe();
      ApplyDodge();
      DecayForces();
      LimitForces();
    }

    //  Save variables for next frame
    LastVelocity = Velocity;
  }

  public void Init(Ship owner, TurretParams turretParams)
  {
    this.owner = owner;
    this.turretParams = turretParams;
    // Turrets are detached from any parent; FixedUpdate keeps them on the owner by setting the
    // position instead.
    transform.parent = null;
  }

  void AddOwnerTorque(Vector3 torque)
  {
    torqueBuffer += torque;
  }

  /// <summary>
  /// Runs only for turrets, from FixedUpdate.
  /// </summary>
  void ApplyOwnerTorque()
  {
    rotationForces += torqueBuffer;
    torqueBuffer = Vector3.zero;
  }

  /// <summary>
  /// End-of-frame bookkeeping: per-frame buffers and projectile tracking are cleared, noise and
  /// audio-visual state are updated, and each "this frame" flag either extends its state or ends
  /// it.
  /// </summary>
  private void LateUpdate()
  {
    if (ViewerMode)
    {
      return;
    }

    //  Reset stats
    DamageBuffer = 0f;
    pickupBuffer.Clear();
    killBuffer.Clear();
    buffBuffer.Clear();
    LevelBuffer = 0;
    DataBuffer = 0f;
    DroneUsedThisFrame = false;
    InteractedThisFrame = false;
    NearbyMines.Clear();
    ClosestMine = null;
    ClosestMineDistance = -1f;
    IncomingHomingProjectiles.Clear();
    ClosestHomingProjectile = null;
    ClosestHomingProjectileDistance = -1f;
    IncomingDangerProjectiles.Clear();

    ApplyNoise();
    UpdateEngineSound();
    UpdateEngineGlows();
    UpdateEmote();
    UpdateDamageFX();

    // Steering has to be sent every frame: without a Move call this frame, the movement packet and
    // engine glow drop back to idle.
    if (!strafePacketRecievedThisFrame)
    {
      MovementPacket = Vector3.zero;
    }

    strafePacketRecievedThisFrame = false;

    // Releasing the jump button for one frame zeroes the charge and removes the jump FX and its
    // sounds.
    if (!jumpChargedThisFrame)
    {
      JumpCharge = 0f;

      if (jumpFX)
      {
        MasterAudio.StopAllSoundsOfTransform(jumpFX.transform);
        jumpFX.Despawn();
        jumpFX = null;
      }
    }

    jumpChargedThisFrame = false;

    // The teleport state lasts exactly one frame after the last OnEnteredPortal call.
    if (IsTeleporting)
    {
      if (!TeleportedThisFrame)
      {
        IsTeleporting = false;
      }
      else
      {
        TeleportedThisFrame = false;
      }
    }

    // The flash ends on the first LateUpdate in which no ApplyExplosionFlash came in.
    if (ExplosionFlash)
    {
      if (!explosionFlashThisFrame)
      {
        ExplosionFlash = false;
      }
      else
      {
        explosionFlashThisFrame = false;
      }
    }

    UpdateCloak();
    UpdateShield();

    // A refreshed boost holds the timer at exactly afterburnDuration, so the activation flag
    // survives. A frame with no AfterburnContinous call leaves the timer below it, which clears
    // the flag, and the next press pays the activation cost again.
    if (afterburnTimer < afterburnDuration)
    {
      afterburnActivatedThisFrame = false;
    }

    // When the timer runs out the thrusters are removed and the stop sound plays.
    if (IsAfterburning)
    {
      afterburnTimer -= Time.deltaTime;

      if (afterburnTimer <= 0f)
      {
        ResetAfterburner();
        MasterAudio.PlaySound3DAtTransformAndForget("Afterburn Stop", transform);
      }
    }
  }
  #endregion

  #region Pilot

  /// <summary>
  /// Pilot passive bonuses are added to the modifiers; OnDespawned clears Pilot and resets all
  /// modifiers, so the bonuses last until despawn.
  /// </summary>
  public void AddPilot(Pilot pilot)
  {
    Pilot = pilot;
    AddShipModifier(Pilot.Data.passiveBonus.shipModifier);
    AddTechModifier(Pilot.Data.passiveBonus.techModifier);
    AddWeaponModifier(Pilot.Data.passiveBonus.weaponModifier);
  }
  #endregion

  #region Init FX
  void InitFX()
  {
    InitEngineGlows();
    InitLights();
    InitVaporTrails();
    InitMovementFX();
  }
  #endregion

  #region Model
  /// <summary>
  /// Structures get scenery colors and every other class a team paint color; both get the fx color
  /// as emission.
  /// </summary>
  void SetModelColors(Color paintColor, Color fxColor)
  {
    switch (ShipClass)
    {
      case ShipClasses.Structure:
        model.SetSceneryColors(paintColor, fxColor);
        SetEmissionColor(fxColor);
        break;
      default:
        model.SetTeamColor(paintColor);
        SetEmissionColor(fxColor);
        break;
    }
  }

  /// <summary>
  /// Example: a Boss with an emission intensity of 3 gets the color × 3.
  /// </summary>
  public void SetEmissionColor(Color color)
  {
    model.SetEmission(color * EmissionIntensity);
  }

  #endregion

  #region Movement

  /// <summary>
  /// Frozen ships cannot steer. The torque added this call is also passed to every turret so they
  /// turn with the hull.
  /// </summary>
  public void LookRotate(Vector3 dir, float speed = 1f)
  {
    if (IsFrozen)
    {
      return;
    }

    Vector3 torque = TurnTowards(dir, transform.forward, ref rotationForces, TurnSpeed * speed, TurnAccell, false);
    AddTurretTorque(torque);
  }

  /// <summary>
  /// Turns the direction into yaw torque added to rotationForces, and returns that torque so
  /// callers can pass it on.
  /// </summary>
  public static Vector3 TurnTowards(Vector3 dir, Vector3 forward, ref Vector3 rotationForces, float turnSpeed, float turnAccell, bool preciseControl)
  {
    // Only the horizontal part of the direction counts; a straight up or down direction becomes
    // zero and adds no torque.
    Vector3 flatDir = Vector3.ProjectOnPlane(dir, Vector3.up);
    dir = flatDir.normalized;

    if (dir == Vector3.zero)
    {
      return Vector3.zero;
    }

    Quaternion targetRot = Quaternion.LookRotation(dir, Vector3.up);

    // Vector3.Angle gives degrees from 0 to 180; the cross product then signs it.
    float maxTurnDelta = turnSpeed * Time.deltaTime;
    float angle = Vector3.Angle(forward, dir);
    Vector3 cross = Vector3.Cross(forward, dir);

    // A target to the right gives cross.y > 0, a negative angle and positive yaw torque, which
    // turns the nose right.
    if (cross.y > 0)
    {
      angle *= -1;
    }

    Vector3 torque = Vector3.zero;

    // Precise mode steps by at most the remaining angle, with a dead zone of half a frame's turn.
    if (preciseControl)
    {
      maxTurnDelta = Mathf.Min(angle, maxTurnDelta);
      float threshold = turnSpeed * 0.5f * Time.deltaTime;

      if (angle > threshold)
      {
        torque = new Vector3(0f, -maxTurnDelta, 0f);
      }
      else if (angle < -threshold)
      {
        torque = new Vector3(0f, maxTurnDelta, 0f);
      }
    }
    else
    {
      // Default mode ignores targets within 3 degrees and otherwise adds turnSpeed × deltaTime ×
      // turnAccell. Example: 180 × 0.02 × 2 → 7.2 per call, which InertialRotation then clamps to
      // ±3.6.
      float accellDelta = maxTurnDelta * turnAccell;
      int threshold = 3;

      if (angle > threshold)
      {
        torque = torque + new Vector3(0f, -accellDelta, 0f);
      }
      else if (angle < -threshold)
      {
        torque = torque + new Vector3(0f, accellDelta, 0f);
      }
    }

    // Torque builds up over calls; InertialRotation clamps and decays it each physics step.
    rotationForces = rotationForces + torque;

    return torque;
  }

  /// <summary>
  /// Hands the steering torque to each turret's owner-torque buffer.
  /// </summary>
  public void AddTurretTorque(Vector3 torque)
  {
    foreach (AIShip turret in Turrets)
    {
      turret.Ship.AddOwnerTorque(torque);
    }
  }

  public static void InertialRotation(ref Vector3 rotationForces, Rigidbody rigidbody, float turnSpeed, float turnDecell)
  {
    // With no torque left nothing is written, so other code can set the angular velocity directly.
    if (rotationForces == Vector3.zero)
    {
      return;
    }

    // Each axis is clamped to ±turnSpeed × deltaTime before being written as angular velocity, and
    // the stored value is then decayed. Without new torque the ship slows its turn smoothly rather
    // than stopping dead.
    float turnDelta = turnSpeed * Time.deltaTime;
    rotationForces.x = Mathf.Clamp(rotationForces.x, -turnDelta, turnDelta);
    rotationForces.y = Mathf.Clamp(rotationForces.y, -turnDelta, turnDelta);
    rotationForces.z = Mathf.Clamp(rotationForces.z, -turnDelta, turnDelta);
    rigidbody.angularVelocity = rotationForces;
    rotationForces = MathHelper.Decelerate(rotationForces, turnDecell, Time.deltaTime);
  }

  /// <summary>
  /// Returns early with no pending push or torque.
  /// </summary>
  private void ApplyExternalForces()
  {
    if (ExternalVelocity == Vector3.zero &&
        ExternalTorque == Vector3.zero)
    {
      return;
    }

    // Applied as an instant velocity change, so mass and deltaTime do not enter here; mass was
    // already handled in AddExternalForce.
    rigidbody.AddForce(ExternalVelocity, ForceMode.VelocityChange);
    ExternalVelocity = Vector3.zero;
    // The torque is only cleared: AddExternalTorque has already added it to rotationForces.
    ExternalTorque = Vector3.zero;
  }

  /// <summary>
  /// While afterburning, deceleration is MoveDecell × (1 + AfterburnFactor) with afterburnDecel at
  /// 2. Example: MoveDecell 5 and factor 0.5 → 7.5, easing back to 5 as the burn ends.
  /// </summary>
  private void DecayForces()
  {
    if (IsAfterburning)
    {
      float decell = MoveDecell * (1f - AfterburnFactor + afterburnDecel * AfterburnFactor);
      rigidbody.velocity = MathHelper.Decelerate(rigidbody.velocity, decell, Time.fixedDeltaTime);
    }
    else if (Velocity != Vector3.zero)
    {
      rigidbody.velocity = MathHelper.Decelerate(rigidbody.velocity, MoveDecell, Time.fixedDeltaTime);
    }
  }

  /// <summary>
  /// Linear and angular speed are both capped at 40.
  /// </summary>
  private void LimitForces()
  {
    if (Velocity == Vector3.zero)
    {
      return;
    }

    rigidbody.velocity = Vector3.ClampMagnitude(Velocity, maxVelocityMag);
    rigidbody.angularVelocity = Vector3.ClampMagnitude(AngularVelocity, maxVelocityMag);
  }

  private void DeltaDamageDecay()
  {
    if (deltaDamage == 0f)
    {
      return;
    }

    // Example: with MaxHull 100 and 60 recent damage, the decay is 30 per second, so it reaches 0
    // after 2 s.
    deltaDamage -= MaxHull * 0.3f * Time.deltaTime;
    deltaDamage = Mathf.Max(deltaDamage, 0f);
  }

  /// <summary>
  /// Turrets pass pushes to their owner. Otherwise the force is optionally divided by mass and
  /// scaled by MoveDecell × 5, then summed for the next FixedUpdate. Example: force 2, mass 1,
  /// MoveDecell 4 → 40 velocity change.
  /// </summary>
  public void AddExternalForce(Vector3 force, bool useMass, bool useDecel = true)
  {
    if (owner)
    {
      owner.AddExternalForce(force, useMass, useDecel);
    }
    else
    {
      if (useMass)
      {
        force /= rigidbody.mass;
      }

      if (useDecel)
      {
        force *= MoveDecell * 5f;
      }

      ExternalVelocity += force;
    }
  }

  public void AddExternalTorque(Vector3 torque, bool useMass, bool useDecel = true)
  {
    if (owner)
    {
      owner.AddExternalTorque(torque, useMass, useDecel);
    }
    else
    {
      if (useMass)
      {
        torque /= rigidbody.mass;
      }

      if (useDecel)
      {
        // Scaled by TurnDecell × 8, added to both ExternalTorque and rotationForces, and passed on
        // to each turret.
        torque *= TurnDecell * 8f;
      }

      ExternalTorque += torque;
      rotationForces += torque;

      foreach (AIShip turret in Turrets)
      {
        turret.Ship.AddOwnerTorque(torque);
      }
    }
  }

  /// <summary>
  /// Applies a rotation relative to the current physics rotation, used by the tumbling death
  /// behaviours and blindness.
  /// </summary>
  public void RotatePhysics(Quaternion rot)
  {
    rigidbody.MoveRotation(rigidbody.rotation * rot);
  }
  #endregion

  #region Projectile Targeting
  /// <summary>
  /// The turret ship must carry an enabled AIShip, because AI returns null when the component is
  /// disabled.
  /// </summary>
  public void RegisterTurret(Ship turret)
  {
    Turrets.Add(turret.AI);
  }

  /// <summary>
  /// Duplicate registrations within a frame are ignored. A new mine replaces the closest one only
  /// when it is nearer, or when none has been set yet (-1).
  /// </summary>
  public void RegisterNearbyMine(Projectile p)
  {
    if (NearbyMines.Contains(p))
    {
      return;
    }

    NearbyMines.Add(p);
    float dist = Vector3.Distance(transform.position, p.transform.position);

    if (ClosestMineDistance < 0f || dist < ClosestMineDistance)
    {
      ClosestMine = p;
      ClosestMineDistance = dist;
    }
  }

  /// <summary>
  /// The ID set removes duplicates, but the closest-projectile check runs on every call.
  /// </summary>
  public void RegisterIncomingHomingProjectile(Projectile p)
  {
    IncomingHomingProjectiles.Add(p.ID);
    float dist = Vector3.Distance(transform.position, p.transform.position);

    if (ClosestHomingProjectileDistance < 0f || dist < ClosestHomingProjectileDistance)
    {
      ClosestHomingProjectile = p;
      ClosestHomingProjectileDistance = dist;
    }
  }

  private bool incomingDangerLastFrame = false;

  /// <summary>
  /// Projectiles from this ship's own team are never counted as danger.
  /// </summary>
  public void RegisterDangerProjectile(Projectile p)
  {
    if (p.Team != Team)
    {
      IncomingDangerProjectiles.Add(p.ID);
    }
  }

  /// <summary>
  /// Warnings only for a live player; the sound plays when the set changes from empty to non-empty,
  /// not every frame.
  /// </summary>
  private void DangerWarning()
  {
    if (ShipClass != ShipClasses.Player || State != StateTypes.Alive)
    {
      return;
    }

    if (IncomingDangerProjectiles.Count > 0)
    {
      if (!incomingDangerLastFrame)
      {
        incomingDangerLastFrame = true;
        PlayComputerSound("Event Warning", 5);
      }
    }
    else
    {
      incomingDangerLastFrame = false;
    }
  }

  private void ResetDangerProjectiles()
  {
    incomingDangerLastFrame = false;
    IncomingDangerProjectiles.Clear();
  }
  #endregion

  #region Model

  void LoadModel(ShipModel p)
  {
    Vector3 pos = transform.position;

    if (ShipClass == ShipClasses.Structure)
    {
      // Structures sit 1.25 units lower.
      pos += Vector3.up * -1.25f;
    }

    // The model becomes a child of this transform, and ModelRoot is its transform; hover bobbing,
    // leaning, scaling and FX anchors all act on it.
    model = Model.Create(ShipData.modelData.meshData, pos, transform.rotation, transform, 9);

    // Rim color is the normalized scene fog color, so rims match the level's atmosphere.
    Color fogColor = RenderSettings.fogColor.Normalize();
    SetRimColor(fogColor);

    ModelRoot = model.transform;
  }

  /// <summary>
  /// Rim strength 0.3, or 0.45 for rivals.
  /// </summary>
  void SetRimColor(Color color)
  {
    float rimStrength = 0.3f;

    switch (ShipClass)
    {
      case ShipClasses.Rival:
        rimStrength *= 1.5f;
        break;
    }

    model.SetRimColor(color, rimStrength);
  }
  #endregion

  #region FX

  private List<FXGlow> lights = new List<FXGlow>(16);

  void InitLights()
  {
    foreach (Transform light in ShipData.modelData.lights)
    {
      if (light)
      {
        // Anchor positions are treated as points in model space and converted to world space; null
        // anchors are skipped.
        Vector3 pos = ModelRoot.TransformPoint(light.position);
        FXGlow glow = FXGlow.Create(pos, ModelRoot, lightFlare, 0.55f, ShipColors.fx.Color);
        lights.Add(glow);
      }
    }
  }

  void ClearLights()
  {
    foreach (FXGlow light in lights)
    {
      light.Despawn();
    }

    lights.Clear();
  }

  private List<TrailFX> vaporTrails = new List<TrailFX>(16);

  /// <summary>
  /// Trails are rebuilt from model anchors; OnEnteredPortal clears and rebuilds them around a
  /// teleport.
  /// </summary>
  void InitVaporTrails()
  {
    foreach (Transform key in ShipData.modelData.vaporTrails)
    {
      Vector3 pos = ModelRoot.TransformPoint(key.position);
      vaporTrails.Add(TrailFX.Create(vaporTrail, Color.white / 4f, pos, ModelRoot));
    }
  }

  void ClearVaporTrails()
  {
    foreach (TrailFX tf in vaporTrails)
    {
      tf.Detach();
    }

    vaporTrails.Clear();
  }

  private List<ParticleFX> movementFx = new List<ParticleFX>(16);

  void InitMovementFX()
  {
    foreach (Transform key in ShipData.modelData.movementFx)
    {
      Vector3 pos = ModelRoot.TransformPoint(key.position);
      movementFx.Add(ParticleFX.CreateHoverSteam(pos, FXScale, ModelRoot));
    }
  }

  void ClearMovementFX()
  {
    foreach (ParticleFX fx in movementFx)
    {
      fx.Detach();
    }

    movementFx.Clear();
  }

  private List<EngineGlow> engineGlows = new List<EngineGlow>(16);

  void InitEngineGlows()
  {
    foreach (ShipModel.EngineGlowData key in ShipData.modelData.engineGlows)
    {
      // Glow size follows EngineScale, which ScaleAdd grows; rivals get 25% larger glows.
      float size = key.size * EngineScale;

      if (ShipClass == ShipClasses.Rival)
      {
        size *= 1.25f;
      }

      Vector3 pos = ModelRoot.transform.TransformPoint(key.offset.position);
      engineGlows.Add(EngineGlow.Create(pos, ModelRoot, ShipColors.fx.Color, size));
    }
  }

  /// <summary>
  /// Glows show thrust only on frames where Move was called.
  /// </summary>
  void UpdateEngineGlows()
  {
    foreach (EngineGlow glow in engineGlows)
    {
      glow.IsEngineActive = strafePacketRecievedThisFrame;
      glow.IsAfterburning = IsAfterburning;
    }
  }

  void ClearEngineGlows()
  {
    foreach (EngineGlow glow in engineGlows)
    {
      glow.Despawn();
    }

    engineGlows.Clear();
  }
  #endregion

  #region AI

  void InitAI()
  {
    AIShip ai = gameObject.AddComponent<AIShip>();
  }
  #endregion

  #region Class Setup
  /// <summary>
  /// Only a living ship can kill itself; it reuses the last damage packets and always explodes.
  /// </summary>
  public void KillSelf()
  {
    if (State != StateTypes.Alive)
    {
      return;
    }

    BeginDie(LastWeaponPacket, LastImpactPacket, true, DeathType.Explode);
  }

  /// <summary>
  /// Example: enemy level 10 at difficulty 5 → round(2 + 1) = 3.
  /// </summary>
  public static int GetEnemyPower(int enemyLevel, int difficulty)
  {
    return Mathf.RoundToInt(enemyLevel / 5f + difficulty / 5f);
  }

  public void SetElite()
  {
    // The class is set first so emission intensity uses the Elite value of 2.25.
    ShipClass = ShipClasses.Elite;
    SetEmissionColor(Colors.EnemyElite.fx.Color);
    SetRimColor(Colors.EnemyElite.fx.Color);

    if (ShipData.altPrimary)
    {
      AddWeapon(ShipData.altPrimary);
    }

    if (ShipData.altSecondary)
    {
      AddWeapon(ShipData.altSecondary);
    }

    if (ShipData.altOnDeathWeapon)
    {
      if (OnDeathWeapon)
      {
        OnDeathWeapon.Despawn();
      }

      OnDeathWeapon = Weapon.Create(ShipData.altOnDeathWeapon, this);
    }

    // Each LevelUp and bonus below changes MaxHull, so Hull is refilled once after all of them.
    LevelUp(2);
    shipModifier.maxHullBonus += ShipData.hull.value * 0.5f;
    // The flat mod shrinks for tougher bases: base hull 90 → +0.83, base 300 → +0.25.
    shipModifier.maxHullMod += 75f / ShipData.hull.value;
    shipModifier.turnSpeed += 0.3f;
    shipModifier.moveSpeed += 0.15f;
    // Integer division: at level 2 data gets 2 + 2 = 4, at level 6 it gets 2 + 0 = 2.
    dropModifier.data += 2 + 5 / ShipData.level;
    dropModifier.credits += 1f + 2.5f / ShipData.level;
    Hull = MaxHull;
    // Small ships grow more: radius 1 → +75%, radius 2 → +18.75%.
    ScaleAdd(0.75f / Mathf.Pow(CollisionRadius, 2f));
    emotePitch *= 0.7f;
    emoteVolume *= 1.25f;
    enginePitch *= 0.7f;
    engineVolume *= 1.25f;
  }

  public void SetBoss(WeaponData primary, WeaponData secondary)
  {
    ShipClass = ShipClasses.Boss;
    SetEmissionColor(Colors.EnemyExperimental.fx.Color);
    SetRimColor(Colors.EnemyExperimental.fx.Color);

    // A melee primary is kept; otherwise the boss primary replaces it.
    if (!Primary || Primary.WeaponData.weaponType != WeaponTypes.Melee)
    {
      AddWeapon(primary);
    }

    AddWeapon(secondary);
    LevelUp(3);
    shipModifier.maxHullBonus += ShipData.hull.value;
    shipModifier.maxHullMod += 160f / ShipData.hull.value;
    shipModifier.turnSpeed += 0.6f;
    shipModifier.moveSpeed += 0.3f;
    dropModifier.data += 4 + 15 / ShipData.level;
    Hull = MaxHull;
    ScaleAdd(1.05f / Mathf.Pow(CollisionRadius, 2f));
    emotePitch *= 0.6f;
    emoteVolume *= 1.5f;
    enginePitch *= 0.6f;
    engineVolume *= 1.5f;
  }

  /// <summary>
  /// Same flow as SetBoss with larger values; super bosses keep the Boss class and change only
  /// colors and numbers.
  /// </summary>
  public void SetSuperBoss(WeaponData primary, WeaponData secondary)
  {
    ShipClass = ShipClasses.Boss;
    SetEmissionColor(Colors.EnemySuperBoss.fx.Color);
    SetRimColor(Colors.EnemySuperBoss.fx.Color);

    if (!Primary || Primary.WeaponData.weaponType != WeaponTypes.Melee)
    {
      AddWeapon(primary);
    }

    AddWeapon(secondary);
    LevelUp(6);
    shipModifier.maxHullBonus += 2f * ShipData.hull.value;
    shipModifier.maxHullMod += 500f / ShipData.hull.value;
    shipModifier.turnSpeed += 0.8f;
    shipModifier.moveSpeed += 0.5f;
    aiModifier.thinkRate += 1f;
    aiModifier.burstTime += 0.5f;
    dropModifier.data += 12 + 45 / ShipData.level;
    Hull = MaxHull;
    ScaleAdd(1.25f / Mathf.Pow(CollisionRadius, 2f));
    emotePitch *= 0.5f;
    emoteVolume *= 2f;
    enginePitch *= 0.55f;
    engineVolume *= 2f;
  }

  public void SetRival(PilotData pd, int pilotLevel, WeaponData primary, WeaponData secondary)
  {
    AddPilot(global::Pilot.Create(pd, this));

    // Adds one level's worth of XP per iteration so the pilot reaches pilotLevel.
    for (int i = 0; i < pilotLevel; i++)
    {
      Pilot.XP += Pilot.XPToNextLevel;
    }

    // LevelUp runs before the class becomes Rival, so it uses the branch of the class the ship had
    // before.
    LevelUp(pilotLevel);
    ShipClass = ShipClasses.Rival;
    SetEmissionColor(ShipColors.fx.Color);
    SetRimColor(ShipColors.fx.Color);
    AddWeapon(primary);
    AddWeapon(secondary);
    shipModifier.maxHullBonus += 2f * ShipData.hull.value;
    shipModifier.turnSpeed -= 0.2f;
    shipModifier.moveSpeed += 0.05f;
    // Integer division on Level: at Level 4, 3 + 10/5 = 5.
    dropModifier.data += 3 + 10 / (1 + Level);
    Hull = MaxHull;
    ScaleAdd(0.25f);
    // After ScaleAdd(0.25) this makes the collider about 1.25 × 1.45 ≈ 1.81 times its former
    // radius, larger than the scaled model.
    Collider.radius *= 1.45f;
  }

  public void SetSpawn(int owner, float lifetime)
  {
    IsSpawn = true;
    spawnOwnerID = owner;
    spawnLifetime = lifetime;
    // The owner ID must resolve to a live Weapon; the spawn registers with it and copies its
    // owner's three modifiers.
    Weapon spawner = Entity.Get(owner) as Weapon;
    spawner.RegisterSpawn(ID);
    AddWeaponModifier(spawner.Owner.WeaponModifier);
    AddShipModifier(spawner.Owner.ShipModifier);
    AddTechModifier(spawner.Owner.TechModifier);
    AI.SetEscortTarget(owner);
  }

  /// <summary>
  /// Grows by a fraction: 0.25 → ×1.25 on model scale, collider radius and engine scale, then
  /// recomputes FX scale and hover height from the new bounds.
  /// </summary>
  private void ScaleAdd(float mul)
  {
    ModelRoot.localScale *= 1f + mul;
    Collider.radius *= 1f + mul;
    EngineScale *= 1f + mul;
    UpdateFXScale();
    UpdateHoverHeight();
  }
  #endregion

  #region Death

  #region Death Types
  private enum DurabilityPresets
  {
    Custom,
    Mook,
    Light,
    Medium,
    Heavy,
    Super,
    Mega,
    Juggernaut,
    Boss,
    Elite,
    Rival
  }
  //  Durability
  private struct DurabilityPreset
  {
    public int hull;
    public int shield;

    public DurabilityPreset(int hull, int shield)
    {
      this.hull = hull;
      this.shield = shield;
    }
  }

  private static Dictionary<DurabilityPresets, DurabilityPreset> durability = new Dictionary<DurabilityPresets, DurabilityPreset>()
  {
    {DurabilityPresets.Mook, new DurabilityPreset(15, 0)},
    {DurabilityPresets.Light, new DurabilityPreset(45, 0)},
    {DurabilityPresets.Medium, new DurabilityPreset(90, 0)},
    {DurabilityPresets.Heavy, new DurabilityPreset(180, 0)},
    {DurabilityPresets.Super, new DurabilityPreset(225, 0)},
    {DurabilityPresets.Mega, new DurabilityPreset(270, 0)},
    {DurabilityPresets.Juggernaut, new DurabilityPreset(360, 0)},
    {DurabilityPresets.Boss, new DurabilityPreset(900, 0)},
    {DurabilityPresets.Elite, new DurabilityPreset(720, 0)},
    {DurabilityPresets.Rival, new DurabilityPreset(300, 0)},
  };

  /// <summary>
  /// Dying behaviours chosen by DoDeathFx.
  /// </summary>
  public enum DeathType
  {
    Explode,
    ChainExplode,
    Fireball,
    BlownAway,
    Spin
  }
  #endregion

  /// <summary>
  /// The delta-damage percent each death type fits best; DoDeathFx weights a type by how close the
  /// sampled percent is to this value.
  /// </summary>
  static Dictionary<DeathType, float> deltaThresholds = new Dictionary<DeathType, float>()
  {
    {DeathType.Explode, 0.5f},
    {DeathType.Fireball, 0.5f},
    {DeathType.BlownAway, 0.7f},
    {DeathType.ChainExplode, 0.3f},
    {DeathType.Spin, 0.0f},
  };

  /// <summary>
  /// Only hover ships choose among death types; ground and stationary ships always explode.
  /// </summary>
  static Dictionary<MovementTypes, List<DeathType>> deathTypes = new Dictionary<MovementTypes, List<DeathType>>()
  {
    {MovementTypes.Hover, new List<DeathType>()
    {
      DeathType.Explode, DeathType.ChainExplode, DeathType.Spin, DeathType.Fireball, DeathType.BlownAway
    }},

    {MovementTypes.Ground, new List<DeathType>()
    {
      DeathType.Explode
    }},

    {MovementTypes.Stationary, new List<DeathType>()
    {
      DeathType.Explode
    }},
  };

  /// <summary>
  /// Reused table, cleared before each weighted pick.
  /// </summary>
  private WeightedList<DeathType> deathTable = new WeightedList<DeathType>();

  /// <summary>
  /// Normalized move direction times speed modifier from Move; LateUpdate zeroes it when Move was
  /// not called this frame.
  /// </summary>
  public Vector3 MovementPacket { get; private set; }

  //  Physics
  Vector3 localForce;
  Vector3 localTorque;
  Vector3 worldForce;
  Vector3 worldTorque;

  //  Movement
  Vector3 lookDir;

  //  Explode
  private bool isExploding = false;
  /// <summary>
  /// BeginExplode sets isExploding; DoExplode sets hasExploded on a later step and runs once.
  /// ResetDeathInfo clears both on despawn.
  /// </summary>
  private bool hasExploded = false;
  private float spinRate = 0f;
  private float beginDeathTime;
  private float beginExplodeTime;
  private bool explodeAtImpact = false;
  private float explodeDelay = 0f;
  private float explodeTimer;
  private float deathTimer;

  /// <summary>
  /// Shared by all ships: DoExplode skips a step whose Time.time equals the last ship explosion, so
  /// ships killed together explode on different steps.
  /// </summary>
  private static float lastDeathTime = 0f;
  private DeathType deathType;

  /// <summary>
  /// Bitmask over ShipClass values: a class whose bit is set dies with the Spin behaviour and is
  /// not forced to Explode when hit again while dying.
  /// </summary>
  private const int heroMask = 41;
  #region Death FX
  /// <summary>
  /// Callback from the mesh exploder; the death timer starts when the explosion finishes.
  /// </summary>
  void OnExplosion(float time, Exploder.ExploderObject.ExplosionState state)
  {
    if (state == Exploder.ExploderObject.ExplosionState.ExplosionFinished)
    {
      StartDeathTimer();
    }
  }

  /// <summary>
  /// Invoked from DoExplode with the ship data's spawn settings and position when the data names a
  /// spawn prefab.
  /// </summary>
  public System.Action<OnDeathSpawnParams, Vector3> onDeathSpawns;

  void StartDeathTimer()
  {
    ChangeState(StateTypes.Dead);
    DropPickups();
    Trigger.Fire(gameObject);

    // Players despawn at once; other ships move to the fx layer, stop fireball mode, lose their
    // orbitors and despawn 2 s later in DeathUpdate.
    if (ShipClass == ShipClasses.Player)
    {
      Despawn();
    }
    else
    {
      gameObject.layer = LayerHelper.fx;
      deathTimer = 2f;
      FireballMode = false;
      ResetOrbitors();
    }
  }

  public void DeathExplosion(Vector3 pos)
  {
    // Pushes nearby bodies within 4 collision radii.
    Weapon.RadiusForce(transform.position, CollisionRadius * 4f, CollisionRadius * 3f);

    FXExplosion.CreateSlow(pos, Vector3.up, transform, FXScale * 8);
    // Extra explosions scale with size: radius 2 → 5 chunks spread on a sphere of that radius.
    int chunks = Mathf.RoundToInt(CollisionRadius * 2.5f);

    for (int i = 0; i < chunks; i++)
    {
      Vector3 offset = ModelRoot.position + UnityEngine.Random.onUnitSphere * CollisionRadius * 1f;
      FXExplosion.CreateSlow(offset, Vector3.zero, transform, FXScale * 8);
    }

    FXFlash.Create(pos, Vector3.up, null, FXScale * 15, Colors.Blast.Color);
    Blast.Create(pos, transform, 0f, CollisionRadius * 3f, 0.75f, Colors.Blast.Color / 2f, 0.25f);
    ParticleFX.CreateCorona(pos, FXScale * 32, Colors.Blast.Color, null);
    // Example: FXScale 1 → 250 sparks.
    int sparks = 150 + Mathf.RoundToInt(FXScale * 100);
    ParticleFX.CreateExplosionSparks(pos, sparks);
    LightFX.Create(pos, new LightFX.Params(0.5f, FXScale * 12f, 8f), Colors.Blast.Color, true);
    Debris.SpawnDebris(2, FXScale * 2, pos, 20, true, Vector3.up, FXVelocity);
    Debris.SpawnDebris(5 + FXScale * 4, 1, pos, 20, false, Vector3.up, FXVelocity);
    Debris.SpawnDebris(5 + FXScale * 4, 1, pos, 12, false, Vector3.up, FXVelocity);
    FXShockwave.Create(pos, transform, FXScale * 12f, 0.5f, Colors.Blast.Color * 0.75f);

    if (ShipData.deathDecal)
    {
      FXDecal.Create(transform.position + Singleton<LevelGenerator>.Instance.FloorOffset, Vector3.up, ShipData.deathDecal, Colors.Blast.Color);
    }

    // Players, rivals and bosses also flash and punch nearby ships; elites only get the larger
    // shockwave and a different sound.
    switch (ShipClass)
    {
      case ShipClasses.Player:
        DoExplosionFlash();
        FXShockwave.Create(pos, transform, FXScale * 24f, 0.75f, Colors.Blast.Color * 0.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("Rival Explosion", pos, 0.5f);
        break;
      case ShipClasses.Rival:
        DoExplosionFlash();
        FXShockwave.Create(pos, transform, FXScale * 24f, 0.75f, Colors.Blast.Color * 0.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("Rival Explosion", pos, 0.5f);
        break;
      case ShipClasses.Elite:
        FXShockwave.Create(pos, transform, FXScale * 24f, 0.75f, Colors.Blast.Color * 0.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("Explosive Crack", pos, 0.5f);
        break;
      case ShipClasses.Boss:
        DoExplosionFlash();
        FXShockwave.Create(pos, transform, FXScale * 48f, 0.75f, Colors.Blast.Color * 0.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("Boss Explosion", pos);
        break;
    }

    ScreenShaker.DoShake(pos, new ScreenShakeParams { duration = 0.2f, radius = 40f, strength = FXScale * 12.5f });
  }

  public ParticleSystem DoDamageTrail(Vector3 pos, float size = 1f)
  {
    ParticleSystem fx = Singleton<SharedAssets>.Instance.fx.damagedTrail;
    ParticleSystem trail = PoolManager.Pools["FX"].Spawn(fx, pos, Quaternion.identity, ModelRoot);
    // Trail scale grows as hull drops: full hull → ×1, half → ×2, empty → ×3, times size and
    // FXScale.
    Vector3 scale = Vector3.one * size * FXScale * (1 + ((1 - HullPercent) * 2f));

    for (int i = 0; i < trail.transform.childCount; i++)
    {
      trail.transform.GetChild(i).localScale = scale;
    }

    return trail;
  }

  #endregion

  #region Behaviors

  public void DoDeathFx(float damage)
  {
    beginDeathTime = Time.time;

    // Generator ships and ships in the hero-mask classes always spin; a hit of at least MaxHull
    // always explodes at once.
    if (ShipData.flags.generator)
    {
      DoDeathFx(DeathType.Spin);
    }
    else if (((1 << (int)ShipClass) & heroMask) != 0)
    {
      DoDeathFx(DeathType.Spin);
    }
    else if (damage >= MaxHull)
    {
      DoDeathFx(DeathType.Explode);
    }
    else
    {
      // Otherwise the recent-damage percent is randomised around its own value with a quarter of
      // it as spread, then each allowed type is weighted by 1 − |threshold − sample| and kept only
      // at 0.5 or more.
      float deltaPercent = DeltaDamagePercent;
      deltaPercent = MathHelper.SampleGaussian(deltaPercent, deltaPercent / 4);
      deathTable.Clear();

      foreach (DeathType type in deathTypes[ShipData.movementType])
      {
        // Example with a hover ship at sample 0.6: Explode, Fireball and BlownAway weigh 0.9,
        // ChainExplode 0.7, and Spin 0.4 is dropped.
        float percent = 1f - Mathf.Abs(deltaThresholds[type] - deltaPercent);

        if (percent >= 0.5f)
        {
          deathTable.AddItem(type, percent);
        }
      }

      // If no type clears 0.5, the ship explodes.
      if (deathTable.Count > 0)
      {
        deathType = deathTable.GetRandomElement();
      }
      else
      {
        deathType = DeathType.Explode;
      }

      // A random Explode bursts at the impact point, not at the model center.
      if (deathType == DeathType.Explode)
      {
        explodeAtImpact = true;
      }

      DoDeathFx(deathType);
    }
  }

  public void DoDeathFx(DeathType deathType)
  {
    // Once exploding, later death requests are ignored.
    if (isExploding)
    {
      return;
    }

    this.deathType = deathType;

    switch (deathType)
    {
      case DeathType.Explode:
        BeginExplode();
        break;
      case DeathType.ChainExplode:
        InitChainExplode();
        break;
      case DeathType.Spin:
        BeginHero();
        break;
      case DeathType.Fireball:
        InitFireball();
        break;
      case DeathType.BlownAway:
        InitBlownAway();
        break;
    }
  }
  #endregion

  #region Death Update / Fixed Update
  /// <summary>
  /// Counts down both the despawn delay after death and the explode delay set by the dying
  /// behaviours.
  /// </summary>
  void DeathUpdate()
  {
    if (deathTimer > 0f)
    {
      deathTimer -= Time.deltaTime;

      if (deathTimer <= 0f)
      {
        Despawn();
      }
    }

    if (explodeTimer > 0f)
    {
      explodeTimer -= Time.deltaTime;

      if (explodeTimer <= 0f)
      {
        BeginExplode();
      }
    }

    if (State != Ship.StateTypes.Dying)
    {
      return;
    }
  }

  void DeathFixedUpdate()
  {
    // Runs every step before the Dying check so the explosion also goes off after the state has
    // moved on; its own guards keep it to one run.
    DoExplode();

    if (State != Ship.StateTypes.Dying)
    {
      return;
    }

    switch (deathType)
    {
      case DeathType.Fireball:
        UpdateFireball();
        break;
      case DeathType.BlownAway:
        UpdateBlownAway();
        break;
      case DeathType.Spin:
        UpdateHero();
        break;
      case DeathType.ChainExplode:
        UpdateChainExplode();
        break;
    }
  }
  #endregion

  void BeginHero()
  {
    // Non-stationary ships are knocked back 10 units along -forward, and their deceleration is cut
    // by 0.75 so they slide further.
    if (!FreezePhysics)
    {
      AddExternalForce(-transform.forward * 10f, false, false);
      shipModifier.moveDecell -= 0.75f;
    }

    lookDir = Vector3.left;

    if (RndHelper.Bool())
    {
      lookDir *= -1f;
    }

    // Bigger ships burn longer: radius 1 → base 1.15 s, randomised by RndHelper.Mod; the overload
    // FX outlasts it by 0.5 s.
    explodeDelay = (0.5f + CollisionRadius * 0.65f) * RndHelper.Mod(0.25f);
    StartExplodeTimer(explodeDelay);

    FXOverload.Create(transform.position, ModelRoot, CollisionRadius * 24f, explodeDelay + 0.5f, Colors.Blast.Color);
  }

  void UpdateHero()
  {
    if (!FreezePhysics)
    {
      // Assigns (not adds) the turn modifier so the spin slows as the timer runs out: with half
      // the delay left it is 6.
      shipModifier.turnSpeed = (explodeTimer / explodeDelay) * 12f;
      LookRotate(transform.TransformDirection(lookDir));
    }

    // Small random explosions stop in the last 0.3 s; each frame has a chance of 12 × deltaTime.
    if (explodeTimer > 0.3f)
    {
      if (RndHelper.Bool(12f * Time.deltaTime))
      {
        Vector3 pos = ModelRoot.position + UnityEngine.Random.onUnitSphere * 0.9f * CollisionRadius;
        float size = 4f * FXScale / (1f + explodeTimer * 2f) * RndHelper.Mod(0.5f);
        FXExplosion.CreateSlow(pos, Vector3.zero, ModelRoot, size);
        ScreenShaker.DoShake(pos, new ScreenShakeParams(30f, 0.2f, 1f));
        MasterAudio.PlaySound3DAtVector3AndForget("Explosion 01", pos, 0.5f);
      }
    }
  }

  /// <summary>
  /// Sets a sliding spin death: deceleration cut by 0.5, a world force from the current velocity, a
  /// random side, a 2–3 s timer and a single explode-on-touch.
  /// </summary>
  void BeginSpin()
  {
    shipModifier.moveDecell -= 0.5f;
    worldForce = Velocity * 1.5f;
    worldForce += Velocity.normalized * 12f;
    lookDir = Vector3.left;

    if (RndHelper.Bool())
    {
      lookDir *= -1f;
    }

    float delay = UnityEngine.Random.Range(2f, 3f);
    StartExplodeTimer(delay);
    explodeOnTouchCount = 1;
  }

  void InitFireball()
  {
    FireballMode = true;
    // FireballMode has already stored the current velocity; this adds it again scaled by
    // MoveDecell × 5.
    AddExternalForce(Velocity, false, true);
    float delay = UnityEngine.Random.Range(1.3f, 2f);
    StartExplodeTimer(delay);
    explodeOnTouchCount = 1;
    AddFlameFX();
  }

  void UpdateFireball()
  {
    if (Time.time > beginDeathTime + 0.3f)
    {
      // After 0.3 s the fireball explodes once its speed falls to 3 or below (squared speed 9).
      if (Velocity.sqrMagnitude <= 9f)
      {
        BeginExplode();
      }
    }
  }

  /// <summary>
  /// Explodes after 1.4–2.4 s or on the first touch.
  /// </summary>
  void InitBlownAway()
  {
    explodeDelay = UnityEngine.Random.Range(1.4f, 2.4f);
    StartExplodeTimer(explodeDelay);
    explodeOnTouchCount = 1;
  }

  void UpdateBlownAway()
  {
    if (Time.time > beginDeathTime + 0.3f)
    {
      Vector3 flatVel = Velocity;

      // After 0.3 s the ship explodes once its speed falls to 9 or below (squared speed 81).
      if (flatVel.sqrMagnitude <= 81f)
      {
        BeginExplode();
        return;
      }
    }

    // Tumble strength is the last hit's damage (at least 6) over MaxHull × 8500 per second; the
    // push along the flattened hit direction tapers linearly as the timer runs out.
    float strength = Mathf.Max((LastWeaponPacket.Damage * LastImpactPacket.DamageMod), 6);
    float percent = strength / MaxHull;

    float torqueStrength = percent * 8500;
    torqueStrength *= Time.deltaTime;
    Quaternion extRot = MathHelper.ExternalRotation(LastImpactPacket.TargetPos, LastImpactPacket.Point, LastImpactPacket.Dir, torqueStrength, CollisionRadius);
    RotatePhysics(extRot);

    Vector3 extForce = Vector3.ProjectOnPlane(LastImpactPacket.Dir, Vector3.up).normalized * MoveSpeed * LastImpactPacket.Speed * 0.13f * (1f / explodeDelay) * explodeTimer;
    extForce *= Time.deltaTime;
    AddExternalForce(extForce, false, true);
  }

  void InitChainExplode()
  {
    shipModifier.moveDecell -= 0.5f;
    explodeDelay = CollisionRadius * 0.5f * RndHelper.Mod(0.25f);
    StartExplodeTimer(explodeDelay);

    // Throws the ship along the last hit direction, with longer delays throwing it further: delay
    // 0.5 → 7.5.
    AddExternalForce(LastImpactPacket.Dir * explodeDelay * 15f, false, false);
    FXOverload.Create(transform.position, ModelRoot, CollisionRadius * 24f, explodeDelay + 0.5f, Colors.Blast.Color);
  }

  void UpdateChainExplode()
  {
    float strength = Mathf.Max((LastWeaponPacket.Damage * LastImpactPacket.DamageMod), 6);
    float percent = strength / MaxHull;
    float torqueStrength = percent * 500;
    torqueStrength *= Time.deltaTime;
    Quaternion extRot = MathHelper.ExternalRotation(LastImpactPacket.TargetPos, LastImpactPacket.Point, LastImpactPacket.Dir, torqueStrength, CollisionRadius);
    RotatePhysics(extRot);

    // The chance of a sub-explosion rises as the timer runs out: 4 × (0.5 + 1/(1+t)) per second,
    // so 4/s at t = 1 and 6/s at t = 0.
    if (RndHelper.Bool(4f * (0.5f + (1f / (1f + explodeTimer))) * Time.deltaTime))
    {
      // The explosion spread grows from 0.425 radii at the start (timer = delay) toward 0.85 radii
      // at the end.
      float range = (explodeDelay / (explodeDelay + explodeTimer)) * 0.85f * CollisionRadius;
      Vector3 pos = ModelRoot.position + UnityEngine.Random.onUnitSphere * range;
      FXExplosion.CreateFast(pos, Vector3.zero, ModelRoot, FXScale * 3 * RndHelper.Mod(0.5f));
      FXExplosion.CreateSlow(pos, Vector3.zero, ModelRoot, FXScale * 3 * RndHelper.Mod(0.5f));
      ScreenShaker.DoShake(pos, new ScreenShakeParams(30f, 0.2f, FXScale * 2f));
      MasterAudio.PlaySound3DAtVector3AndForget("Explosion 01", pos, 0.5f);
    }
  }

  /// <summary>
  /// Picks a right or left push depending on which side the impact came from, then turns it into
  /// torque.
  /// </summary>
  private Vector3 GetSpinTorque(Vector3 impactDir)
  {
    Vector3 localDir = transform.InverseTransformDirection(impactDir);
    Vector3 forceDir = Vector3.zero;

    if (localDir.x > 0f)
    {
      forceDir = Vector3.right;
    }
    else
    {
      forceDir = Vector3.left;
    }

    Vector3 torque = MathHelper.VelocityToTorque(transform.TransformDirection(forceDir));
    return torque;
  }

  /// <summary>
  /// Crash death: 3.5–4.5 s timer, flames, one explode-on-touch, and CrashMode, which stops the
  /// hover bobbing.
  /// </summary>
  void InitCrash()
  {
    explodeDelay = UnityEngine.Random.Range(3.5f, 4.5f);
    StartExplodeTimer(explodeDelay);
    AddFlameFX();
    explodeOnTouchCount = 1;
    CrashMode = true;
  }

  void UpdateCrash()
  {
    // Keeps driving forward with a speed factor that falls from 2.5 to 0.5 as the timer runs out.
    Move(transform.forward, 0.5f + (2f / explodeDelay) * explodeTimer);

    float strength = Mathf.Max((LastWeaponPacket.Damage * LastImpactPacket.DamageMod), 6);
    float percent = strength / MaxHull;
    float torqueStrength = percent * 2500;
    torqueStrength *= Time.deltaTime;
    Quaternion extRot = MathHelper.ExternalRotation(LastImpactPacket.TargetPos, LastImpactPacket.Point, LastImpactPacket.Dir, torqueStrength, CollisionRadius);
    RotatePhysics(extRot);
  }

  void AddFlameFX()
  {
    FXFireball.Create(this);
    MasterAudio.PlaySound3DFollowTransformAndForget("Crash", transform);
  }

  /// <summary>
  /// DeathUpdate counts this down and calls BeginExplode at zero.
  /// </summary>
  void StartExplodeTimer(float delay)
  {
    explodeTimer = delay;
  }

  #region Bonus
  /// <summary>
  /// Only the first call counts. It cancels any pending timer and fires the on-death weapon at
  /// once; the visible blast waits for DoExplode on a later step.
  /// </summary>
  void BeginExplode()
  {
    if (isExploding)
    {
      return;
    }

    beginExplodeTime = Time.time;
    isExploding = true;
    explodeTimer = 0f;
    FireOnDeathWeapon();
  }

  void DoExplode()
  {
    // Waits at least one step after BeginExplode and after any other ship's explosion at the same
    // time value.
    if (!isExploding || hasExploded || Time.time == beginExplodeTime || Time.time == lastDeathTime)
    {
      return;
    }

    hasExploded = true;
    MasterAudio.StopAllSoundsOfTransform(transform);
    lastDeathTime = Time.time;

    Vector3 pos;

    // Only the randomly chosen Explode sets explodeAtImpact; other deaths burst at the model
    // center.
    if (explodeAtImpact)
    {
      pos = LastImpactPacket.Point;
    }
    else
    {
      pos = ModelRoot.position;
    }

    DeathExplosion(pos);

    float minDown = 14f;
    float maxDown = 42f;
    // Debris scatter goes from 14 to 42 with recent damage: 0.5 → 28.
    float scatterDown = minDown + DeltaDamagePercent * (maxDown - minDown);

    int minStrength = 3;
    int maxStrength = 5;
    // Example: FXScale 1 → 3 + 2 = 5; larger ships get higher values.
    int explodeStrength = minStrength + Mathf.RoundToInt(FXScale * (maxStrength - minStrength));

    // Barrels and blades are taken off the weapons before the model mesh is shattered.
    if (Primary)
    {
      Primary.RemoveBarrels();
      Primary.RemoveBlade();
    }

    if (Secondary)
    {
      Secondary.RemoveBarrels();
      Secondary.RemoveBlade();
    }

    // The model is broken into pieces, and OnExplosion starts the death timer when that finishes.
    FXHelper.ExplodeObject(model.gameObject, scatterDown, explodeStrength, false, Vector3.zero, OnExplosion);

    MasterAudio.PlaySound3DAtVector3AndForget("Ship Explosion", pos);

    if (ShipData.onDeathSpawns.prefab)
    {
      onDeathSpawns(ShipData.onDeathSpawns, transform.position);
    }
  }
  #endregion
  #endregion

  #region Shield
  public bool IsShielded { get; private set; }

  /// <summary>
  /// Shield() must be called every frame; UpdateShield in LateUpdate turns the shield off on the
  /// first frame without a call.
  /// </summary>
  bool shieldActivatedThisFrame = false;
  SphereCollider shieldCollider;
  ShieldBubble shieldFX;
  float shieldRadius = 1f;

  /// <summary>
  /// Example: radius 1 with shieldRadius 1 → 1, or 4 for the player.
  /// </summary>
  private float ShieldRadius
  {
    get
    {
      float val = CollisionRadius * shieldRadius;

      if (ShipClass == ShipClasses.Player)
      {
        val *= 4f;
      }

      return val;
    }
  }

  public void Shield()
  {
    // The frame flag is set even when the shield is already up, which is what keeps it alive.
    shieldActivatedThisFrame = true;

    if (IsShielded)
    {
      return;
    }

    shieldFX = ShieldBubble.Create(ShieldRadius, ShipColors.fx.Color, model.transform);
    shieldFX.Activate();
    IsShielded = true;

    // The trigger collider is added once and reused; its radius is set only at creation, so later
    // size changes do not resize it.
    if (!shieldCollider)
    {
      shieldCollider = gameObject.AddComponent<SphereCollider>();
      shieldCollider.isTrigger = true;
      shieldCollider.radius = ShieldRadius;
    }
    else
    {
      shieldCollider.enabled = true;
    }
  }

  void DisableShield()
  {
    IsShielded = false;
    shieldActivatedThisFrame = false;

    if (shieldCollider)
    {
      shieldCollider.enabled = false;
    }

    if (shieldFX)
    {
      shieldFX.Deactivate();
    }
  }

  void UpdateShield()
  {
    if (IsShielded)
    {
      if (shieldActivatedThisFrame)
      {
        shieldActivatedThisFrame = false;
      }
      else
      {
        DisableShield();
      }
    }
  }

  void ShieldDamage(WeaponPacket wp, ImpactPacket ip)
  {
    shieldFX.DoImpactFX(ip.Dir, wp.Color);
    MasterAudio.PlaySound3DAtVector3AndForget("Barrier Impact", ip.Point);
  }

  void ResetShield()
  {
    DisableShield();
  }
  #endregion

  #region Hull
  /// <summary>
  /// Invulnerable ships take no damage and play a barrier sound. BypassFriendlyFire skips the team
  /// check; otherwise Weapon.CanDamage decides. Returns whether the hit killed.
  /// </summary>
  public bool ReceiveDamage(WeaponPacket wp, ImpactPacket ip)
  {
    bool validHit = false;

    if (!IsInvulnerable)
    {
      if (wp.BypassFriendlyFire)
      {
        validHit = true;
      }
      else
      {
        validHit = Weapon.CanDamage(wp.Team, wp.SourceID, !wp.AI, Team, ID, (ShipClass == ShipClasses.Player));
      }
    }

    if (IsInvulnerable)
    {
      MasterAudio.PlaySound3DAtVector3AndForget("Barrier Impact", ip.Point);
    }

    if (validHit)
    {
      // The last packets are recorded only while alive, so dying behaviours keep using the hit
      // that started the death.
      if (State != StateTypes.Dying && State != StateTypes.Dead)
      {
        LastWeaponPacket = wp;
        LastImpactPacket = ip;
      }

      // Freeze weapons add freeze stacks instead of damage; the damage lands later when the freeze
      // ends.
      if (wp.Flags.freeze)
      {
        Freeze(wp, ip);
        return false;
      }

      return ApplyDamage(wp, ip);
    }

    return false;
  }

  bool ApplyDamage(WeaponPacket wp, ImpactPacket ip)
  {
    float damage = wp.Damage * ip.DamageMod;

    // Self hits are reduced by selfDamageReduction, and a player takes a further ×0.25.
    if (wp.SourceID == ID)
    {
      damage *= 1f - wp.WeaponModifier.selfDamageReduction;

      if (ShipClass == ShipClasses.Player)
      {
        damage *= 0.25f;
      }
    }

    //Flanking bonus
    if (ip.Dir != Vector3.zero && ShipClass != ShipClasses.Player && ShipClass != ShipClasses.Rival && ShipData.movementType != MovementTypes.Stationary)
    {
      // The dot product of the ship's facing and the hit direction chooses the bonus: 0.75 or more
      // gives the rear 50%, 0.25 to 0.75 gives 25%, and less gives none. The weapon's flanking
      // modifier scales it: rear with flanking 0.2 → ×1.6.
      float angle = Vector3.Dot(transform.forward, ip.Dir);
      float percent = 0f;

      float flankStart = 25f / 100;
      float flankEnd = 75f / 100;
      float flankPercent = 25f / 100;
      float rearPercent = 50f / 100;

      if (angle >= flankEnd)
      {
        percent = rearPercent;
      }
      else if (angle >= flankStart)
      {
        percent = flankPercent;
      }

      damage *= 1f + percent * (1f + wp.WeaponModifier.flanking);
    }

    // Recent damage is recorded before the AI friendly-fire halving, so the death type reflects
    // the full hit.
    deltaDamage += damage;

    #region AI
    if (AI && wp.SourceID != -1)
    {
      AI.Anger(damage, wp.SourceID);
    }
    #endregion

    // Only hits from another team count as enemy damage.
    if (Team != wp.Team)
    {
      lastDamagedByEnemyTime = Time.time;
    }

    lastDamagedTime = Time.time;

    #region Stun Knockback
    // AI shots against AI ships of the same team do half damage unless they bypass friendly fire.
    if (!wp.BypassFriendlyFire && Team == wp.Team && AI && wp.AI)
    {
      damage *= 0.5f;
    }

    // AI stun length is damage over max hull × 3, clamped to 0.05–0.75 s and reduced by class.
    // Example: 10 damage on 100 hull → 0.3 s, or 0.15 s for an Elite.
    if (AI && ShipClass != ShipClasses.Rival && !ShipData.flags.stunResistant)
    {
      float resist = 0f;

      if (ShipClass == ShipClasses.Elite)
      {
        resist = 0.5f;
      }
      else if (ShipClass == ShipClasses.Boss)
      {
        resist = 0.75f;
      }

      float stunPercent = Mathf.Clamp((damage / MaxHull) * 3, 0.05f, 0.75f) * (1f - resist);
      Stun(stunPercent);
    }
    #endregion

    #region Status
    // Flash hits blind for about 2 s, randomised and scaled by DamageMod.
    if (wp.Flags.flash)
    {
      Blind(2f * RndHelper.Mod(0.25f) * ip.DamageMod, ip.Dir);
    }

    // Only a full-strength hit (DamageMod exactly 1) can convert.
    if (wp.Flags.convert && ip.DamageMod == 1f)
    {
      Convert(wp);
    }
    #endregion

    #region Force
    // Knockback is applied on the horizontal plane and needs a hit direction.
    if (!FreezePhysics && ip.Dir != Vector3.zero)
    {
      Vector3 flatDir = Vector3.ProjectOnPlane(ip.Dir, Vector3.up);
      Vector3 dir = flatDir.normalized;

      if (wp.Force != 0f)
      {
        Vector3 force = dir * wp.Force;

        if (ShipClass != ShipClasses.Player)
        {
          // Non-player knockback scales with hit strength. Example: DamageMod 1 and 10 of 100 hull
          // → force × (5 + 0.1 × 40) = × 9.
          force *= ip.DamageMod * 5f + (damage / MaxHull) * maxVelocityMag;
        }

        AddExternalForce(force, true);
        float forward = Vector3.Dot(transform.forward, dir);

        // A hit against the facing (dot ≤ −0.7) also adds a quarter-strength yaw torque.
        if (forward <= -0.7f)
        {
          Vector3 torque = MathHelper.VelocityToTorque(force) * 0.25f;
          torque.Set(0f, torque.y, 0f);
          AddExternalTorque(torque, true);
        }
      }
    }
    #endregion

    // 0 when not alive, so the critical-hull warning cannot fire for a dying ship.
    float beginHullPercent = (State == StateTypes.Alive) ? HullPercent : 0f;

    // Shields absorb the hit: no hull loss and no kill, only impact FX.
    if (IsShielded)
    {
      ShieldDamage(wp, ip);
    }
    else if (damage > 0f)
    {
      DamageBuffer += damage;

      if (State == StateTypes.Alive)
      {
        // Popups appear when a player hits an AI ship, or when the player ship is hit.
        if ((!wp.AI && AI != null) || ShipClass == ShipClasses.Player)
        {
          TextPopup.DoDamagePopup(ID, damage, wp);
        }

        //  AI
        if (!IsSpawn || Team != Composer.PlayerTeam)
        {
          // Player hits on AI ships show that ship's display, except spawned ships on the player
          // team.
          if (AI && !wp.AI)
          {
            ShipDisplay.AddDisplay(this);
          }
        }
      }

      // A converted ship hit by its new team loses part of a buffer of max hull / 3; once the
      // buffer is used up it reverts.
      if (IsHacked && wp.Team == Team)
      {
        convertDamageBuffer -= damage;

        if (convertDamageBuffer <= 0f)
        {
          Deconvert();
        }
      }

      Hull -= damage;
      HullHitFx(wp, ip);
      bool isKill = false;

      // Zero is exact because of the clamp in the Hull setter. Frozen ships are forced to explode,
      // and others pick a death by damage.
      if (Hull == 0f)
      {
        if (IsFrozen)
        {
          BeginDie(wp, ip, true, DeathType.Explode);
        }
        else
        {
          BeginDie(wp, ip, false, DeathType.Explode);
        }

        isKill = true;
      }

      if (ShipClass == ShipClasses.Player)
      {
        MasterAudio.PlaySound3DFollowTransformAndForget("Player Hull Damage", transform);

        // The warning fires once, on the hit that takes hull from above 33% to 33% or below.
        if (HullPercent <= hullCriticalThreshold && beginHullPercent > hullCriticalThreshold)
        {
          PlayComputerSound("Low Hull", 6);
          TextPopup.DoMessagePopup(transform, "HULL CRITICAL");
        }

        // Example: 10 damage on 100 max hull → aberration 0.4 and shake strength 0.8.
        float aberrate = 0.1f + (damage / MaxHull) * 3;
        Camera.main.GetComponent<DamageAberration>().Add(aberrate);
        float strength = 0.5f + (damage / TotalMaxHealth) * 3;
        ScreenShaker.DoShake(transform.position, new ScreenShakeParams(30f, 0.1f, strength));
      }

      return isKill;
    }

    return false;
  }
  #endregion

  #region Events
  /// <summary>
  /// Both keep the longer of the running and the new duration.
  /// </summary>
  void Stun(float duration)
  {
    stunTimer = Mathf.Max(stunTimer, duration);
  }

  void Disarm(float duration)
  {
    disarmTimer = Mathf.Max(disarmTimer, duration);
  }

  void DoExplosionFlash()
  {
    float radius = CollisionRadius + 30f;
    float closeLimit = radius * 0.5f;

    // Every ship within radius + 30, this one included, gets a flash fading linearly to zero at
    // the edge, up to 0.35 at the center.
    int overlapCount = Physics.OverlapSphereNonAlloc(transform.position, radius, PhysicsHelper.cBuffers[0], LayerHelper.shipMask);

    for (int i = 0; i < overlapCount; i++)
    {
      Ship ship = PhysicsHelper.cBuffers[0][i].GetComponent<Ship>();
      float dist = Vector3.Distance(transform.position, ship.transform.position);
      float intensity = (1f - dist / radius) * 0.35f;

      ship.ApplyExplosionFlash(intensity);

      // Ships within a quarter of the radius with no obstruction on the raycast mask also get a
      // torque punch.
      if (dist <= closeLimit * 0.5f)
      {
        Vector3 dir = (ship.transform.position - transform.position).normalized;

        if (!Physics.Raycast(transform.position, dir, dist, 65822))
        {
          float strength = (1 - (dist / closeLimit)) * (1f + Mass) * 2f;
          ApplyExplosionPunch(dir, intensity);
        }
      }
    }
  }

  /// <summary>
  /// Overlapping flashes keep the strongest intensity.
  /// </summary>
  void ApplyExplosionFlash(float intensity)
  {
    if (!ExplosionFlash)
    {
      ExplosionFlash = true;
      ExplosionFlashIntensity = intensity;
    }
    else
    {
      ExplosionFlashIntensity = Mathf.Max(ExplosionFlashIntensity, intensity);
    }

    explosionFlashThisFrame = true;
  }

  void ApplyExplosionPunch(Vector3 dir, float intensity)
  {
    Vector3 torque = MathHelper.VelocityToTorque(dir * intensity);
    AddExternalTorque(torque, true, false);
  }

  void ResetExplosionFlash()
  {
    ExplosionFlash = false;
    explosionFlashThisFrame = false;
    ExplosionFlashIntensity = 0f;
  }

  /// <summary>
  /// Players and rivals are blinded for half as long and get no spin; other ships get a normalized
  /// yaw torque from the hit direction.
  /// </summary>
  void Blind(float duration, Vector3 dir)
  {
    if (ShipClass == ShipClasses.Player || ShipClass == ShipClasses.Rival)
    {
      duration *= 0.5f;
    }
    else
    {
      blindTorque = MathHelper.VelocityToTorque(dir);
      blindTorque.Set(0f, blindTorque.y, 0f);
      blindTorque.Normalize();
    }

    blindTimer = Mathf.Max(blindTimer, duration);
  }

  /// <summary>
  /// Only AI ships other than rivals spin while blinded, and only while alive.
  /// </summary>
  void UpdateBlind()
  {
    if (!IsBlinded || !AI || ShipClass == ShipClasses.Rival || State != StateTypes.Alive)
    {
      return;
    }

    // The spin rate fades over the last 2 s: with 1 s left the ship turns at half its turn speed.
    float turnDelta = TurnSpeed * Mathf.Min(1f, blindTimer * 0.5f) * Time.deltaTime;
    RotatePhysics(Quaternion.Euler(blindTorque * turnDelta));
  }

  /// <summary>
  /// Hull that must be lost to the new team's fire before a conversion breaks.
  /// </summary>
  float convertDamageBuffer;
  int convertSource;

  /// <summary>
  /// Same-team hits do nothing. A converted ship hit by its original team reverts, and the original
  /// team is saved only on the first conversion.
  /// </summary>
  void Convert(WeaponPacket wp)
  {
    if (wp.Team == Team)
    {
      return;
    }

    if (IsHacked && wp.Team == preConvertTeam)
    {
      Deconvert();
      return;
    }

    if (!IsHacked)
    {
      preConvertTeam = Team;
    }

    // Example: damage modifier 0.5 against an Elite → 12 × 1.5 × 0.5 = 9 s; resistance 1 gives 0,
    // so nothing happens.
    float duration = 12f * (1f + wp.WeaponModifier.damage) * (1f - ConvertResistance);

    if (duration > 0f)
    {
      Team = wp.Team;
      convertSource = wp.WeaponID;
      ConvertTimer = duration;
      convertDamageBuffer = MaxHull / 3f;
      FXConvert.Create(ID);
      MasterAudio.PlaySound3DAtTransformAndForget("Hack", transform);
    }
  }

  void UpdateConvert()
  {
    if (ConvertTimer > 0f)
    {
      ConvertTimer -= Time.deltaTime;

      if (ConvertTimer <= 0f)
      {
        Deconvert();
      }
    }
  }

  /// <summary>
  /// Restores the saved team and tells the converting weapon, if it still exists, that this ship
  /// was released.
  /// </summary>
  public void Deconvert()
  {
    Team = preConvertTeam;
    ConvertTimer = 0f;

    if (convertSource >= 0)
    {
      Weapon wep = Entity.Get(convertSource) as Weapon;

      if (wep)
      {
        wep.OnChildDeconverted(ID);
      }

      convertSource = -1;
    }
  }

  void ResetConvert()
  {
    if (ConvertTimer > 0f)
    {
      Deconvert();
    }
  }

  /// <summary>
  /// Only the player regenerates matter, and only below full.
  /// </summary>
  void RegenerateEnergy()
  {
    if (ShipClass != ShipClasses.Player || MatterPercent == 1f)
    {
      return;
    }

    Matter += MatterRegenRate * Time.deltaTime;
  }
  #endregion

  #region Health Regen

  /// <summary>
  /// Hull regen applies to every class: 5% of max hull per second once 4 s pass without damage.
  /// </summary>
  const float biomechHullRegenRate = 0.05f;
  const float hullRegenDelay = 4f;

  void RegenerateHull()
  {
    if (TimeSinceDamaged < hullRegenDelay || HullPercent >= 1f)
    {
      return;
    }

    // 5% of the max hull per second.
    Hull += MaxHull * biomechHullRegenRate * Time.deltaTime;
  }
  #endregion

  #region Fire VFX
  private float lastHitFlashTime = 0f;

  public void HullHitFx(WeaponPacket wp, ImpactPacket ip)
  {
    // Hover ships get a visual jolt and tilt from the hit on their model, which does not move the
    // rigidbody.
    if (ShipData.movementType == MovementTypes.Hover && ip.Dir != Vector3.zero)
    {
      Vector3 torque = ip.Dir * ip.DamageMod * 1.75f * MoveDecell;
      Vector3 pushTorque = MathHelper.VelocityToTorque(ip.Dir * ip.DamageMod * 15f * TurnDecell);
      // The X axis is negated so the tilt leans the right way.
      pushTorque.Set(-pushTorque.x, pushTorque.y, pushTorque.z);

      AddHoverVelocity(torque);
      AddHoverTorque(pushTorque);
    }

    // Damage as a fraction of max hull, used to raise the hit-sound pitch.
    float damageMod = wp.Damage * ip.DamageMod / MaxHull;

    if (wp.DoHitParticles)
    {
      FXExplosion.Create(ip.Point, Vector3.zero, transform, 0.5f + 1.5f * CollisionRadius);
      FXFlash.Create(ip.Point, Vector3.zero, transform, 1f + 2f * CollisionRadius, Colors.Blast.Color);
      Debris.SpawnMicroDebris(2f, 0.75f + CollisionRadius * 0.5f, ip.Point, -ip.Dir, Velocity);
    }

    if (wp.DoHitSound)
    {
      float pitch = (1f + damageMod);
      // Sound pitch limit: full hull → 0.6, empty → 1.
      float maxPitch = 1f - HullPercent / 2.5f;
      MasterAudio.PlaySound3DAtVector3AndForget("Damage", transform.position, pitch, maxPitch);
    }

    // The hit flash is limited to once every 0.1 s.
    if (wp.DoHitFlash && Time.time - lastHitFlashTime >= 0.1f)
    {
      Model.CreateHitFlash(model, model.transform);
      lastHitFlashTime = Time.time;
    }
  }
  #endregion

  #region Teleport

  public bool IsTeleporting { get; private set; }

  public bool TeleportedThisFrame { get; private set; }

  public void OnEnteredPortal(Vector3 destination)
  {
    // Trails are cleared before the jump and rebuilt after it, so they do not streak across the
    // level.
    ClearVaporTrails();
    // Height is forced to 0; ships live on the ground plane.
    destination.Set(destination.x, 0f, destination.z);
    transform.position = destination;
    RefreshRoom();
    InitVaporTrails();
    IsTeleporting = true;
    TeleportedThisFrame = true;
  }

  public void Teleport(Vector3 pos)
  {
    pos.Set(pos.x, 0f, pos.z);
    transform.position = pos;
    DoSpawnFX();
    RefreshRoom();

    // An AI that teleports into a room turns to face a random player in it.
    if (AI && Room)
    {
      Ship target = Room.GetRandomPlayer();

      if (target)
      {
        Quaternion rot = Quaternion.LookRotation(target.transform.position - pos, Vector3.up);
        transform.rotation = rot;
      }
    }

    //  Drop stuff
    foreach (PickupData data in purchaseBuffer)
    {
      // Purchases wait until the next teleport and then appear as pickups at the destination.
      Pickup.Create(data, pos, this);
    }

    purchaseBuffer.Clear();
  }

  void DoSpawnFX()
  {
    FXFlash.Create(transform.position, Vector3.up, transform, 4f + CollisionRadius * 8, ShipColors.fx.Color);
    LightFX.Create(transform.position, new LightFX.Params(0.5f, 4f + CollisionRadius * 6, 12f), ShipColors.fx.Color, true);
    Model.CreateSpawnFlash(model, model.transform);
    MasterAudio.PlaySound3DAtVector3AndForget("Spawn", transform.position);
  }
  #endregion

  #region Switch
  public Weapon GetWeapon(WeaponClass weaponClass)
  {
    return (weaponClass == WeaponClass.Primary) ? Primary : Secondary;
  }

  /// <summary>
  /// Compares weapon data only against the two active slots.
  /// </summary>
  public bool HasWeapon(WeaponData wd)
  {
    return (Primary && Primary.WeaponData == wd) || (Secondary && Secondary.WeaponData == wd);
  }
  #endregion

  #region Reset Avatar

  public void FireOnDeathWeapon()
  {
    if (OnDeathWeapon)
    {
      OnDeathWeapon.Fire(true);
    }
  }

  /// <summary>
  /// Zeroes motion and model tilt and refills resources; the state is left unchanged.
  /// </summary>
  public void Reset()
  {
    RestoreResources();
    rigidbody.velocity = Vector3.zero;
    rigidbody.angularVelocity = Vector3.zero;
    ModelRoot.localRotation = Quaternion.identity;
    rotationForces = Vector3.zero;
  }

  public void RestoreResources()
  {
    Hull = MaxHull;
    Matter = MaxMatter;
    // Power resets with every restore, including respawn.
    Power = 0;
  }

  #endregion

  #region Homing Projectiles

  float lastHomingAlertTime;
  bool incomingHomingLastFrame;
  const float homingAlertFreq = 20f;

  /// <summary>
  /// Player-only. The warning voice plays on the first frame a homing projectile is tracked, and
  /// the beep then repeats with a delay equal to distance / 20: 10 units → 0.5 s, so beeps speed up
  /// as it closes in.
  /// </summary>
  void HomingWarning()
  {
    if (ShipClass != ShipClasses.Player || State != StateTypes.Alive)
    {
      return;
    }

    if (ClosestHomingProjectile)
    {
      if (!incomingHomingLastFrame)
      {
        incomingHomingLastFrame = true;
        PlayComputerSound("Homing Warning", 4);
      }

      float delay = ClosestHomingProjectileDistance / homingAlertFreq;

      if (Time.time - lastHomingAlertTime > delay)
      {
        MasterAudio.PlaySound3DFollowTransformAndForget("Homing Alert", ClosestHomingProjectile.transform);
        lastHomingAlertTime = Time.time;
      }
    }
    else
    {
      incomingHomingLastFrame = false;
    }
  }
  #endregion

  #region States

  //  Death
  public enum StateTypes { Alive, Dying, Dead, Despawned }

  public void ChangeState(StateTypes newState)
  {
    State = newState;
  }
  #endregion

  #region Hull Events

  #region Critical Damage
  public void HullCriticalFx(ImpactPacket ip)
  {
    if (AI)
    {
      MasterAudio.PlaySound3DAtVector3AndForget("Enemy Disabled", transform.position);
    }

    FXExplosion.CreateFast(ip.Point, ip.Normal, ModelRoot, 6f);
    // 3 or 4 extra explosions, since the integer Random.Range excludes its upper bound.
    int randExplosions = UnityEngine.Random.Range(3, 5);

    for (int i = 0; i < randExplosions; i++)
    {
      Vector3 pos = ModelRoot.transform.position + UnityEngine.Random.insideUnitSphere * CollisionRadius * 0.75f;
      FXExplosion.CreateSlow(pos, Vector3.zero, ModelRoot, FXScale * 2.5f);
    }
  }
  #endregion

  #region Dying
  void BeginDie(WeaponPacket wp, ImpactPacket ip, bool overrideDeathType = false, DeathType deathType = DeathType.Explode)
  {
    // A dying ship that reaches zero hull again explodes at once, unless its class is in the hero
    // mask.
    if (State == StateTypes.Dying)
    {
      if (((1 << (int)ShipClass) & heroMask) == 0)
      {
        DoDeathFx(DeathType.Explode);
      }
    }
    else if (State == StateTypes.Alive)
    {
      // The first lethal hit records the death packet, plays the death emote and starts dying.
      DeathPacket = wp;
      Emote(EmoteTypes.Death);
      ChangeState(Ship.StateTypes.Dying);
      HullCriticalFx(ip);

      if (overrideDeathType)
      {
        DoDeathFx(deathType);
      }
      else
      {
        DoDeathFx(wp.Damage * ip.DamageMod);
      }

      // The model is greyed out and its lights and rangefinder removed.
      model.SetEmission(Color.black);
      model.SetColor(Color.white / 2f);
      ClearLights();
      RemoveRangefinder();
      // A dying ship is set to half hull so further hits can bring it to zero again and trigger
      // BeginDie.
      Hull = MaxHull / 2f;
      // The killer is read from the last recorded packet's source; ships that still exist get the
      // kill.
      Ship src = Entity.Get(LastWeaponPacket.SourceID) as Ship;

      if (src)
      {
        src.OnEnemyKilled(wp.WeaponClass, ShipClass);
      }
    }
  }

  void CreditReward()
  {
    if (!AI)
    {
      return;
    }

    // Level × 0.125 × 50, randomised and split between players. Example: level 8 with 2 players →
    // 25 each before randomisation.
    int reward = Mathf.RoundToInt(Level * 0.125f * RndHelper.Mod(0.25f) * 50 / Singleton<Composer>.Instance.Session.Players.Count);

    foreach (Player player in Singleton<Composer>.Instance.Session.Players)
    {
      Ship ship = player.Ship;

      if (ship)
      {
        ship.AddCredits(transform, reward);
      }
    }
  }

  void DropPickups()
  {
    Singleton<Loot>.Instance.CreateDrops(this);
  }
  #endregion

  #endregion

  #region Noise
  /// <summary>
  /// Only the loudest noise this frame is kept.
  /// </summary>
  public void MakeNoise(float radius)
  {
    _noiseBuffer = Mathf.Max(_noiseBuffer, radius);
  }

  /// <summary>
  /// Decays 5 units per second: a radius of 32 takes 6.4 s to fade.
  /// </summary>
  private void ApplyNoise()
  {
    _noiseRadius = _noiseBuffer;
    _noiseBuffer = Mathf.MoveTowards(_noiseBuffer, 0f, 5f * Time.deltaTime);
  }
  #endregion

  #region Statics
  /// <summary>
  /// Results go into the shared PhysicsHelper.cBuffers[0], so callers must read them before another
  /// query overwrites the buffer.
  /// </summary>
  public static int GetNearbyShips(Vector3 sourcePos, float searchRadius)
  {
    int overlapCount = Physics.OverlapSphereNonAlloc(sourcePos, searchRadius, PhysicsHelper.cBuffers[0], LayerHelper.shipMask);
    return overlapCount;
  }

  /// <summary>
  /// Filters in place by setting rejected entries to null; the returned count is unchanged, so
  /// callers must skip nulls.
  /// </summary>
  public static int GetNearbyEnemyShips(Vector3 origin, short sourceTeam, float searchRadius, bool mustBeVisible, bool mustBeAlive)
  {
    int overlapCount = GetNearbyShips(origin, searchRadius);

    for (int i = 0; i < overlapCount; i++)
    {
      Ship ship = PhysicsHelper.cBuffers[0][i].GetComponent<Ship>();

      if (!ship || ship.Team == sourceTeam || (mustBeAlive && ship.State != StateTypes.Alive))
      {
        // Null components, same-team ships and (if required) ships not alive are removed.
        PhysicsHelper.cBuffers[0][i] = null;
      }
      else if (mustBeVisible)
      {
        Vector3 dir = ship.transform.position - origin;
        float dist = dir.magnitude;

        // Visibility is a raycast against a fixed layer mask; any hit along the way hides the
        // target.
        if (Physics.Raycast(origin, dir, dist, 65822))
        {
          PhysicsHelper.cBuffers[0][i] = null;
        }
      }
    }

    return overlapCount;
  }

  public static Ship GetNearestEnemyActor(Vector3 sourcePos, short sourceTeam, float searchRadius, bool mustBeVisible, bool mustBeAlive)
  {
    Ship target = null;
    // Squared distances are compared, which avoids square roots and gives the same order.
    float closestDist = float.MaxValue;

    int overlapCount = GetNearbyEnemyShips(sourcePos, sourceTeam, searchRadius, mustBeVisible, mustBeAlive);

    for (int i = 0; i < overlapCount; i++)
    {
      if (!PhysicsHelper.cBuffers[0][i])
      {
        continue;
      }

      Ship ship = PhysicsHelper.cBuffers[0][i].GetComponent<Ship>();
      float dist = (ship.transform.position - sourcePos).sqrMagnitude;

      if (dist < closestDist)
      {
        target = ship;
        closestDist = dist;
      }
    }

    return target;
  }

  public static Ship GetFarthestEnemyActor(Vector3 sourcePos, short sourceTeam, float searchRadius, bool mustBeVisible, bool mustBeAlive)
  {
    Ship target = null;
    float farthestDist = float.MinValue;

    int overlapCount = GetNearbyEnemyShips(sourcePos, sourceTeam, searchRadius, mustBeVisible, mustBeAlive);

    for (int i = 0; i < overlapCount; i++)
    {
      if (!PhysicsHelper.cBuffers[0][i])
      {
        continue;
      }

      Ship ship = PhysicsHelper.cBuffers[0][i].GetComponent<Ship>();
      float dist = (ship.transform.position - sourcePos).sqrMagnitude;

      if (dist > farthestDist)
      {
        target = ship;
        farthestDist = dist;
      }
    }

    return target;
  }
  #endregion

  #region Projectiles

  void OnCollisionEnter(Collision collision)
  {
    int layer = collision.collider.gameObject.layer;

    // Hitting level geometry cancels a dodge.
    if (layer == LayerHelper.level)
    {
      ResetDodge();
    }

    // Collisions on these layers use up explode-on-touch charges; the last one while Dying forces
    // an explosion.
    switch (layer)
    {
      case 8:
      case 9:
      case 16:
        if (explodeOnTouchCount > 0)
        {
          explodeOnTouchCount--;

          if (explodeOnTouchCount == 0 && State == StateTypes.Dying)
          {
            DoDeathFx(DeathType.Explode);
          }
        }
        break;
    }

    float force = 0f;
    force = collision.relativeVelocity.magnitude;

    if (force > 0f)
    {
      float magnitude = Mathf.Min(force * 5f, maxVelocityMag);
      Quaternion normalRot = Quaternion.LookRotation(collision.contacts[0].normal);

      // Above 3 units of relative speed, players and dying ships shake the screen, and above 6
      // they play an impact sound.
      if (force > 3f)
      {
        if (ShipClass == ShipClasses.Player || State == StateTypes.Dying)
        {
          if (force > 6f)
          {
            MasterAudio.PlaySound3DAtVector3AndForget("Ship Impact", collision.contacts[0].point);
          }

          ScreenShaker.DoShake(collision.contacts[0].point, new ScreenShakeParams(30f, 0.2f, force / 20f));
        }
      }

      // A player bumping another ship pushes it away with 0.2 × impact speed and recoils by the
      // same push times the other ship's mass.
      if (ShipClass == ShipClasses.Player && collision.collider.gameObject.layer == LayerHelper.ship)
      {
        Ship other = collision.collider.GetComponent<Ship>();

        Vector3 otherForce = (other.transform.position - transform.position).normalized * force * 0.2f;
        other.AddExternalForce(otherForce, true);
        AddExternalForce(-otherForce * other.Mass, true);
      }
    }
  }
  #endregion

  #region Terrain

  /// <summary>
  /// Ground ships and structures die on hole terrain. Other ships only change the terrain modifier;
  /// moving between path and hole gives hover ships a small vertical bob, and players hear a
  /// terrain sound.
  /// </summary>
  void UpdateTerrainModifier()
  {
    Pathfinding.GraphNode node = Agent.NearestNode;

    if (node != null)
    {
      if (ShipClass == ShipClasses.Structure || ShipData.movementType == MovementTypes.Ground)
      {
        if (node.Tag == (uint)Terrain.Hole)
        {
          KillSelf();
          return;
        }
      }

      // Node tags with no modifier leave the current modifier in place.
      TerrainModifier tm = global::TerrainModifier.Get(node.Tag);

      if (tm != null)
      {
        TerrainModifier prevMod = TerrainModifier;
        TerrainModifier = tm;

        if (prevMod != null)
        {
          if (prevMod != TerrainModifier)
          {
            switch (node.Tag)
            {
              case (uint)Terrain.Path:
                if (prevMod == global::TerrainModifier.Get((uint)Terrain.Hole))
                {
                  AddHoverVelocity(Vector3.up * 0.35f);
                }
                break;
              case (uint)Terrain.Hole:
                if (prevMod == global::TerrainModifier.Get((uint)Terrain.Path))
                {
                  AddHoverVelocity(Vector3.down * 0.35f);
                }
                break;
            }

            if (ShipClass == ShipClasses.Player)
            {
              string sound = string.Empty;

              switch (node.Tag)
              {
                case (uint)Terrain.Path:
                  sound = "Terrain Floor";
                  break;
                case (uint)Terrain.Hole:
                  sound = "Terrain Hole";
                  break;
              }

              MasterAudio.PlaySound3DFollowTransformAndForget(sound, transform);
            }
          }
        }
      }
    }
  }
  #endregion

  #region Shock
  void Shock(float duration)
  {
  }

  void Deshock()
  {

  }
  #endregion

  #region Input

  #region Purchase
  public void AddPurchase(PickupData p)
  {
    // Credits are deducted without a check here. Upgrades apply at once; everything else waits in
    // the purchase buffer until the next teleport.
    Credits -= p.Cost;

    if (p.Type == PickupTypes.Upgrade)
    {
      Pickup prefab = Pickup.Create(p, transform.position, this);
      CollectPickup(prefab);
    }
    else
    {
      purchaseBuffer.Add(p);
    }
  }
  #endregion

  #region Drone
  public void AddDrone(DroneData droneData)
  {
    Drone.Init(droneData, this);
  }

  /// <summary>
  /// Does nothing without a drone; activation counts as item use this frame.
  /// </summary>
  public void ActivateDrone()
  {
    if (Drone.DroneData)
    {
      Drone.Activate();
      DroneUsedThisFrame = true;
    }
  }

  /// <summary>
  /// Drops the current drone as a pickup thrown forward and locked for 2.5 s, then resets the
  /// drone.
  /// </summary>
  private void DropDrone()
  {
    Pickup pickup = Pickup.Create(Drone.DroneData, transform.position, null);
    pickup.Rigidbody.AddForce(transform.forward * 3.3f * 2f, ForceMode.VelocityChange);
    pickup.PickupLock = 2.5f;
    RemoveDrone();
  }

  private void RemoveDrone()
  {
    Drone.Reset();
  }

  #endregion

  #region Drive

  public void AddDrive(DriveData drive)
  {
    Drive = drive;
  }

  /// <summary>
  /// Same toss-and-lock drop as weapons, then clears the drive slot.
  /// </summary>
  void DropDrive()
  {
    Pickup p = Pickup.Create(Drive, transform.position, null);
    p.Rigidbody.AddForce(transform.forward * 3.3f * 2f, ForceMode.VelocityChange);
    p.PickupLock = 2.5f;
    RemoveDrive();
  }

  void RemoveDrive()
  {
    Drive = null;
  }
  void ResetDrive()
  {
    if (Drive)
    {
      RemoveDrive();
    }
  }
  #endregion

  #region Consumable
  /// <summary>
  /// Single use: activation sets the same item-used flag as drones and empties the slot.
  /// </summary>
  public void ActivateConsumable()
  {
    if (!Consumable)
    {
      return;
    }

    Consumable.Activate(ID);
    DroneUsedThisFrame = true;
    MasterAudio.PlaySound3DAtTransformAndForget(Consumable.activationSound, transform);
    Consumable = null;
  }

  public void AddConsumable(ConsumableData consumable)
  {
    Consumable = consumable;
  }

  void DropConsumable()
  {
    Pickup p = Pickup.Create(Consumable, transform.position, this);
    p.Rigidbody.AddForce(transform.forward * 3.3f * 2f, ForceMode.VelocityChange);
    p.PickupLock = 2.5f;
    ResetConsumable();
  }

  void ResetConsumable()
  {
    DroneUsedThisFrame = false;
    Consumable = null;
  }
  #endregion

  public void AddCredits(Transform source, int bonus)
  {
    Credits += bonus;
    TextPopup.DoBonusPopup(source.position, bonus, BonusTypes.Credits);
  }

  public void ConsumeKey()
  {
    Keys -= 1;
    TextPopup.DoMessagePopup(transform, "KEY CONSUMED");
  }

  /// <summary>
  /// Pulls auto-collect pickups (not keys) toward a live player when there is a clear line of
  /// sight.
  /// </summary>
  void AttractPickups()
  {
    if (ShipClass != ShipClasses.Player || State != StateTypes.Alive)
    {
      return;
    }

    // Base radius 8, grown by pickupAttractionRadius: 0.5 → 12.
    float radius = 8f * (1f + ShipModifier.pickupAttractionRadius);
    int overlapCount = Physics.OverlapSphereNonAlloc(transform.position, radius, PhysicsHelper.cBuffers[0], LayerHelper.pickupMask);

    for (int i = 0; i < overlapCount; i++)
    {
      Pickup p = PhysicsHelper.cBuffers[0][i].GetComponent<Pickup>();

      if (!p.PickupData.IsAutoPickup(this) || p.PickupData.Type == PickupTypes.Key)
      {
        continue;
      }

      Ray cast = new Ray(transform.position, p.transform.position - transform.position);
      float dist = Vector3.Distance(transform.position, p.transform.position);

      if (Physics.Raycast(cast, dist, 65822))
      {
        continue;
      }

      // Pull speed fades with distance: at half the radius 15 × 0.5 = 7.5 units per second, at the
      // edge 0.
      float percent = 15f * (1f - (dist / radius)) * Time.deltaTime;
      p.Rigidbody.MovePosition(p.transform.position - cast.direction * percent);
    }
  }

  public Interactable GetClosestInteractable()
  {
    int mask = LayerHelper.interactableMask;
    // Interactables must be within 3 units; the nearest by squared distance wins.
    int overlapCount = Physics.OverlapSphereNonAlloc(transform.position, 3f, PhysicsHelper.cBuffers[0], mask);
    float targetingDist = float.MaxValue;
    Interactable target = null;

    for (int i = 0; i < overlapCount; i++)
    {
      Collider col = PhysicsHelper.cBuffers[0][i];
      float dist = (transform.position - col.transform.position).sqrMagnitude;

      if (dist < targetingDist)
      {
        targetingDist = dist;
        target = col.GetComponent<Interactable>();
      }
    }

    return target;
  }

  public Pickup GetClosestInteractablePickup()
  {
    Pickup target = null;
    float targetingDist = float.MaxValue;

    foreach (Pickup p in pickupDetector.NearbyPickups)
    {
      // Locked pickups, such as freshly dropped ones, are skipped.
      if (p.PickupData.IsInteractable && p.PickupLock <= 0f)
      {
        float dist = (transform.position - p.transform.position).sqrMagnitude;

        if (dist < targetingDist)
        {
          targetingDist = dist;
          target = p;
        }
      }
    }

    return target;
  }

  /// <summary>
  /// Nearby interactables take priority over pickups; either one sets InteractedThisFrame, which
  /// also breaks cloak.
  /// </summary>
  public void UseClosestInteractable()
  {
    Interactable interactable = GetClosestInteractable();

    if (interactable != null)
    {
      interactable.Interact(this);
      InteractedThisFrame = true;
    }
    else
    {
      Pickup p = GetClosestInteractablePickup();

      if (p)
      {
        CollectPickup(p);
        InteractedThisFrame = true;
      }
    }
  }
  #endregion

  #region Collect

  PickupDetector pickupDetector;

  void OnPickupDetected(Pickup p)
  {
    if (p.PickupData.IsAutoPickup(this))
    {
      CollectPickup(p);
    }
  }

  /// <summary>
  /// Applies the pickup by type, then plays its sound and flash, adds a shockwave for major
  /// pickups, plays the computer line, despawns it and records it in this frame's pickup buffer.
  /// </summary>
  void CollectPickup(Pickup p)
  {
    //  Bonus
    float pitch = 1f;

    if (p.PickupData.Type == PickupTypes.Bonus)
    {
      BonusData bd = p.PickupData as BonusData;

      float bonusValue = bd.bonusValue;

      switch (bd.bonusType)
      {
        // DataBuffer gets the raw value and the pilot gets XP with the data modifier applied.
        case BonusTypes.Data:
          DataBuffer += bonusValue;
          bonusValue *= (1f + ShipModifier.dataPickupMod);
          Pilot.XP += bonusValue;
          break;
        case BonusTypes.Hull:
          bonusValue *= (1f + ShipModifier.hullPickupMod);
          Hull += bonusValue;
          break;
        case BonusTypes.Matter:
          // Matter bonuses are fractions of max matter: 0.25 with MaxMatter 100 → 25.
          Matter += bonusValue * MaxMatter;
          break;
        case BonusTypes.Credits:
          // Credit values are multiplied by 50 and cut to an integer: 1.5 with a 0.1 modifier →
          // 82.5 → 82.
          bonusValue *= 50f;
          bonusValue *= (1f + ShipModifier.creditPickupMod);
          Credits += (int)bonusValue;
          break;
        case BonusTypes.Key:
          Keys += 1;
          break;
        case BonusTypes.Power:
          Power += 1;
          break;
      }

      // Pitch uses the modified value: data 10 → 0.55, and credits near 50 → about 0.51.
      if (bd.bonusType == BonusTypes.Data || bd.bonusType == BonusTypes.Credits)
      {
        pitch = 0.5f + (0.5f / bonusValue);
      }
      else if (bd.bonusType == BonusTypes.Power)
      {
        // Power pitch rises with power: 50% → 0.75, 100% → 1.
        pitch = (1f + PowerPercent) * 0.5f;
      }

      if (bd.bonusType == BonusTypes.Key)
      {
        TextPopup.DoMessagePopup(p.transform, bd.Name);
      }
      else if (bd.bonusType == BonusTypes.Power)
      {
        TextPopup.DoMessagePopup(transform, Mathf.RoundToInt(PowerPercent * 100f) + "% Power");
      }
      else if (bd.bonusType != BonusTypes.Data)
      {
        TextPopup.DoBonusPopup(p.transform.position, bonusValue, bd.bonusType);
      }
    }
    //  Weapon
    else if (p.PickupData.Type == PickupTypes.Weapon)
    {
      WeaponData wd = p.PickupData as WeaponData;
      AddWeapon(wd);
      TextPopup.DoPickupPopup(p, wd.Name);

      switch (wd.weaponClass)
      {
        case (WeaponClass.Primary):
          // A new weapon resets that slot's kill counter.
          PrimaryKillBuffer = 0;
          MasterAudio.PlaySound3DAtVector3AndForget("Switch Primary", p.transform.position);
          break;
        case (WeaponClass.Secondary):
          SecondaryKillBuffer = 0;
          MasterAudio.PlaySound3DAtVector3AndForget("Switch Secondary", p.transform.position);
          break;
      }
    }
    //  Orbitor
    else if (p.PickupData.Type == PickupTypes.Orbitor)
    {
      OrbitorData od = p.PickupData as OrbitorData;
      AddOrbitor(od);
      string str = Singleton<StringPool>.Instance.Get("Equipment", "tagPickup001");
      TextPopup.DoPickupPopup(p, str);
    }
    //  Drone
    else if (p.PickupData.Type == PickupTypes.Drone)
    {
      DroneData dd = p.PickupData as DroneData;
      string str = Singleton<StringPool>.Instance.Get("Equipment", dd.tag);
      TextPopup.DoPickupPopup(p, str);

      // An equipped drone is dropped before the new one is installed; drive and consumable pickups
      // follow the same pattern.
      if (Drone.DroneData)
      {
        DropDrone();
      }

      AddDrone(dd);
    }
    //  Drive
    else if (p.PickupData.Type == PickupTypes.Drive)
    {
      DriveData dd = p.PickupData as DriveData;
      string str = Singleton<StringPool>.Instance.Get("Equipment", dd.tag);
      TextPopup.DoPickupPopup(p, str);

      if (Drive)
      {
        DropDrive();
      }

      AddDrive(dd);
    }
    else if (p.PickupData.Type == PickupTypes.Consumable)
    {
      ConsumableData cd = p.PickupData as ConsumableData;
      TextPopup.DoPickupPopup(p, Singleton<StringPool>.Instance.Get("Equipment", cd.tag));

      if (Consumable)
      {
        DropConsumable();
      }

      AddConsumable(cd);
    }
    //  Upgrade
    else if (p.PickupData.Type == PickupTypes.Upgrade)
    {
      UpgradeData ud = p.PickupData as UpgradeData;

      TextPopup.DoPickupPopup(p, ud.Description[0]);
      AddShipModifier(ud.shipModifier);
      AddTechModifier(ud.techModifier);
      AddWeaponModifier(ud.weaponModifier);

      // Pitch drops by 0.05 per upgrade level: level 4 → 0.8.
      pitch *= 1f - ud.level * biomechHullRegenRate;

      // Collected upgrades also go into the drop list.
      drops.Add(p.PickupData);
    }
    //  Key
    else if (p.PickupData.Type == PickupTypes.Key)
    {
      // Keys only fire their trigger here; the key count goes up through key bonuses.
      p.Trigger.Fire(p.gameObject);
    }

    MasterAudio.PlaySound3DAtVector3AndForget(p.PickupData.pickupSound, p.transform.position, 1f, pitch);
    //  Flash
    FXFlash.Create(p.transform.position, Vector3.zero, null, 4.5f, Colors.Damage.Color);
    LightFX.Create(p.transform.position, new LightFX.Params(0.3f, 4f, 2.5f), Colors.Damage.Color, false);

    if ((p.PickupData.Type == PickupTypes.Weapon) ||
        p.PickupData.Type == PickupTypes.Upgrade ||
        p.PickupData.Type == PickupTypes.Orbitor ||
        p.PickupData.Type == PickupTypes.Drive ||
        (p.PickupData.Type == PickupTypes.Bonus && (p.PickupData as BonusData).bonusType == BonusTypes.Power))
    {
      FXShockwave.Create(transform.position, 6f, 0.5f, Colors.PickupConsumeable.Color.SetAlpha(0.75f));
    }

    //  Computer
    int priority = -1;

    // Computer voice priority: weapons and upgrades 3, drones 2, orbitors 1, bonuses 0, anything
    // else −1.
    switch (p.PickupData.Type)
    {
      case PickupTypes.Bonus:
        priority = 0;
        break;
      case PickupTypes.Weapon:
      case PickupTypes.Upgrade:
        priority = 3;
        break;
      case PickupTypes.Drone:
        priority = 2;
        break;
      case PickupTypes.Orbitor:
        priority = 1;
        break;
    }

    PlayComputerSound(p.PickupData.computerSound, priority);

    // The pickup is despawned before it is recorded; only its data is kept.
    p.Despawn();
    pickupBuffer.Add(p.PickupData);
  }

  string lastComputerSound;
  int lastComputerPriority;
  float computerSoundTimer;
  const float computerSoundDelay = 2f;

  /// <summary>
  /// Empty names are ignored. For 2 s after a line plays, a lower-priority line or the same line is
  /// blocked; an equal or higher priority different line interrupts and restarts the timer.
  /// </summary>
  void PlayComputerSound(string sound, int priority)
  {
    if (sound.Length == 0)
    {
      return;
    }

    if (computerSoundTimer > 0f)
    {
      if (priority < lastComputerPriority)
      {
        return;
      }

      if (string.CompareOrdinal(sound, lastComputerSound) == 0)
      {
        return;
      }
    }

    lastComputerSound = sound;
    lastComputerPriority = priority;
    computerSoundTimer = computerSoundDelay;
    MasterAudio.PlaySoundAndForget(sound);
  }

  void UpdateComputerSound()
  {
    if (computerSoundTimer > 0f)
    {
      computerSoundTimer -= Time.deltaTime;
    }
  }

  void ResetComputerSound()
  {
    computerSoundTimer = 0f;
  }

  /// <summary>
  /// Repairs are scaled by hullPickupMod and clamped by the Hull setter.
  /// </summary>
  public void Repair(float amount)
  {
    amount *= 1f + ShipModifier.hullPickupMod;
    Hull += amount;
    TextPopup.DoBonusPopup(transform.position, amount, BonusTypes.Hull);
  }

  /// <summary>
  /// Matter gains are scaled by the energy regen modifier, not a pickup modifier.
  /// </summary>
  public void Materialize(float amount)
  {
    amount *= 1f + ShipModifier.energyRegenRateMod;
    Matter += amount;
    TextPopup.DoBonusPopup(transform.position, amount, BonusTypes.Matter);
  }

  public bool IsAutoRepairActive
  {
    get
    {
      return autoRepairTimer > 0f;
    }
  }

  float autoRepairDuration = 12f;
  float autoRepairDelay = 1f;
  float autoRepairTriggerThreshold = 0.25f;
  float autoRepairTimer;
  float autoRepairRate;
  float autoRepairDelayTimer;

  /// <summary>
  /// Cannot be restarted while running. It lasts 12 s, healing 5 (times hullPickupMod) every second
  /// from the first frame, so about 60 hull in total.
  /// </summary>
  public void ActivateAutoRepair()
  {
    if (IsAutoRepairActive)
    {
      return;
    }

    autoRepairTimer = autoRepairDuration;
    autoRepairRate = 5f;
    MasterAudio.PlaySound3DAtTransformAndForget("Auto Repair", transform);
  }

  private void UpdateAutoRepair()
  {
    if (!IsAutoRepairActive)
    {
      return;
    }

    autoRepairTimer -= Time.deltaTime;

    if (autoRepairTimer > 0f)
    {
      autoRepairDelayTimer -= Time.deltaTime;

      if (autoRepairDelayTimer <= 0f)
      {
        if (HullPercent < 1f)
        {
          float amount = autoRepairRate * (1f + ShipModifier.hullPickupMod);
          Hull += amount;
          TextPopup.DoBonusPopup(transform.position, amount, BonusTypes.Hull);
        }

        PoolHelper.Get(PoolHelper.Types.FX).Spawn(Singleton<SharedAssets>.Instance.fx.repairFX.transform, transform.position, Quaternion.identity, model.transform);
        // The repair FX spawns on every tick, even at full hull.
        autoRepairDelayTimer = autoRepairDelay;
      }
    }
  }

  private void ResetAutoRepair()
  {
    autoRepairTimer = 0f;
    autoRepairDelayTimer = 0f;
  }

  #endregion

  #region Orbitors
  public void AddOrbitor(OrbitorData orbitorData)
  {
    // The limit is 4 plus maxOrbitorCount; at the limit the orbitor with the least ammo is
    // refilled and no new one is added.
    if (orbitors.Count >= (4 + ShipModifier.maxOrbitorCount))
    {
      //  Find lowest ammo and refill it.
      float leastAmmo = float.MaxValue;
      Orbitor lowestOrbitor = null;

      foreach (Orbitor o in orbitors)
      {
        if (o.Weapon.Ammo < leastAmmo)
        {
          leastAmmo = o.Weapon.Ammo;
          lowestOrbitor = o;
        }
      }

      lowestOrbitor.Weapon.RestoreAmmo();
    }
    else
    {
      Orbitor orbitor = Orbitor.Create(orbitorData, this);
      orbitors.Add(orbitor);

      // Adding one resets every orbit so the orbitors spread out again.
      foreach (Orbitor o in orbitors)
      {
        o.ResetOrbit();
      }
    }
  }

  public void FireOrbitors()
  {
    // Iterates backward so the spent orbitors that Fire reports can be removed in place.
    for (int i = orbitors.Count - 1; i >= 0; i--)
    {
      Orbitor o = orbitors[i];

      if (o.Fire())
      {
        if (ShipClass == ShipClasses.Player)
        {
          TextPopup.DoMessagePopup(o.transform, Singleton<StringPool>.Instance.Get("Messages", "tagMsg001"));
        }

        orbitors.RemoveAt(i);
      }
    }
  }

  void UpdateOrbitors()
  {
    if (orbitors.Count == 0)
    {
      return;
    }

    for (int i = 0; i < orbitors.Count; i++)
    {
      // Each orbitor gets its index and the total, so positions adjust as the count changes.
      orbitors[i].Orbit(i, orbitors.Count);
    }
  }

  void ResetOrbitors()
  {
    for (int i = orbitors.Count - 1; i >= 0; i--)
    {
      RemoveOrbitor(i);
    }
  }

  public void DropOrbitor()
  {
    if (orbitors.Count == 0)
    {
      return;
    }

    // The newest orbitor is dropped as a pickup at the ship.
    int slot = orbitors.Count - 1;
    Pickup.Create(orbitors[slot].OrbitorData, transform.position, this);
    RemoveOrbitor(slot);
  }

  void RemoveOrbitor(int index)
  {
    Orbitor o = orbitors[index];
    o.Despawn();
    orbitors.RemoveAt(index);
  }
  #endregion

  #region Room Events
  /// <summary>
  /// The first room entered becomes current. A different room entered while still inside the
  /// current one is kept as nextRoom, and leaving the current room switches to it.
  /// </summary>
  private void OnTriggerEnter(Collider other)
  {
    if (other.gameObject.layer == LayerHelper.room)
    {
      if (!Room)
      {
        Room = other.GetComponent<Room>();
      }
      else if (other != Room.Collider)
      {
        nextRoom = other.GetComponent<Room>();
      }
    }
  }

  private void OnTriggerExit(Collider other)
  {
    if (other.gameObject.layer == LayerHelper.room)
    {
      if (Room && other == Room.Collider)
      {
        Room = nextRoom;
        nextRoom = null;
      }
    }
  }

  void RefreshRoom()
  {
    // This takes the first room the point is inside, or none when the point is in no room.
    int overlapCount = Physics.OverlapSphereNonAlloc(transform.position, 0f, PhysicsHelper.cBuffers[0], LayerHelper.roomMask);
    Room room = overlapCount > 0 ? PhysicsHelper.cBuffers[0][0].GetComponent<Room>() : null;
    Room = room;
    nextRoom = null;
  }
  #endregion

  #region Lifecycle
  public override void Sleep()
  {
    // Does nothing on an inactive object; otherwise attached lights, hover and vapor FX are
    // removed and orbitors put to sleep.
    if (!gameObject.activeSelf)
    {
      return;
    }

    base.Sleep();
    ClearLights();
    ClearMovementFX();
    ClearVaporTrails();

    foreach (EngineGlow glow in engineGlows)
    {
      glow.ClearFlare();
      glow.ClearTrail();
    }

    foreach (Orbitor o in orbitors)
    {
      o.Sleep();
    }
  }

  public override void Wake()
  {
    // Only an inactive ship wakes; FX are rebuilt from the model anchors and the jump flag is
    // cleared.
    if (gameObject.activeSelf)
    {
      return;
    }

    base.Wake();

    InitLights();
    InitMovementFX();
    InitVaporTrails();
    HasJumped = false;

    foreach (Orbitor o in orbitors)
    {
      o.Wake();
    }
  }

  public void Respawn()
  {
    Reset();
    ResetPhysics();
    RestoreVisuals();
    ResetLocals();
    RestoreResources();
    // RestoreVisuals briefly sets the state to Despawned; the state ends as Alive only here.
    State = StateTypes.Alive;
  }

  /// <summary>
  /// Every child with an OnDetach handler gets the message; children without one are ignored.
  /// </summary>
  void ClearAttachedFX()
  {
    gameObject.BroadcastMessage("OnDetach", SendMessageOptions.DontRequireReceiver);
  }

  void RestoreVisuals()
  {
    ChangeState(StateTypes.Despawned);
    model.gameObject.SetActive(true);
  }

  /// <summary>
  /// Clears status timers, noise, recent damage and lifetime, and ends any conversion, afterburn
  /// and dodge.
  /// </summary>
  void ResetLocals()
  {
    stunTimer = 0f;
    disarmTimer = 0f;
    blindTimer = 0f;
    Deshock();
    deltaDamage = 0f;
    _noiseRadius = 0f;
    _noiseBuffer = 0f;
    NearbyMines.Clear();
    Lifetime = 0f;
    ResetConvert();
    ResetAfterburner();
    ResetDodge();
  }

  void ResetDeathInfo()
  {
    isExploding = false;
    hasExploded = false;
    explodeTimer = 0f;
    deathTimer = 0f;
    explodeAtImpact = false;
    spinRate = 0f;
    localForce = Vector3.zero;
    localTorque = Vector3.zero;
    worldForce = Vector3.zero;
    worldTorque = Vector3.zero;
    lookDir = Vector3.zero;
  }

  void ResetFX()
  {
    ClearEngineGlows();
    ClearLights();
    ClearVaporTrails();
    ClearMovementFX();
  }

  /// <summary>
  /// Returns the instance to a spawnable state: buffers, resources, FX, weapons, items, status
  /// effects, turrets, spawner links and modifiers are all reset. The modifiers are reset last,
  /// after the steps that read them.
  /// </summary>
  protected override void OnDespawned()
  {
    base.OnDespawned();
    // Unblocks pathing before anything else changes the ship.
    RemovePathBlocking();
    ViewerMode = false;
    ResetEventBuffers();
    drops.Clear();
    TriggerDrop.Reset();
    Credits = 0;
    Keys = 0;
    Power = 0;
    lastDamagedTime = 0f;
    lastDamagedByEnemyTime = 0f;
    IsTeleporting = false;
    TeleportedThisFrame = false;
    lastHitFlashTime = 0f;
    ResetExplosionFlash();
    transform.rotation = Quaternion.identity;
    transform.localScale = Vector3.one;

    RestoreVisuals();
    ClearAttachedFX();
    ResetLocals();
    ResetPhysics();
    ResetShield();
    ResetWeapons();
    Drone.Reset();
    ResetConsumable();
    ResetJump();
    ResetComputerSound();
    ResetOrbitors();
    ResetEmote();
    ResetDangerProjectiles();
    RemoveRangefinder();
    ResetFire();
    ResetFreeze();
    ResetCloak();
    Trigger.Reset();

    // Turret ships go back to the "Actors" pool along with their owner.
    foreach (AIShip turretAI in Turrets)
    {
      PoolManager.Pools["Actors"].Despawn(turretAI.transform);
    }

    Turrets.Clear();
    explodeOnTouchCount = 0;
    Room = null;
    nextRoom = null;
    LastTargetingEvent.Clear();
    ResetAutoRepair();
    Pilot = null;
    HasJumped = false;
    IsShopping = false;

    // Tells the spawning weapon this spawn is gone and clears the spawn link.
    if (IsSpawn)
    {
      Weapon spawner = Entity.Get(spawnOwnerID) as Weapon;

      if (spawner)
      {
        spawner.OnSpawnDied(ID);
      }

      spawnLifetime = 0f;
      spawnOwnerID = -1;
      IsSpawn = false;
    }

    strafePacketRecievedThisFrame = false;
    InteractedThisFrame = false;
    CrashMode = false;
    ResetDeathInfo();
    ResetFX();
    ResetDamageFX();
    model.Despawn();
    hoverHeight = 0f;
    Level = 0;
    shipModifier = default(ShipModifier);
    weaponModifier = default(WeaponModifier);
    techModifier = default(TechModifier);
    dropModifier = default(DropModifer);
    aiModifier = default(AIModifier);
  }

  /// <summary>
  /// Zeroes velocities and pending forces and restores the class constraints.
  /// </summary>
  void ResetPhysics()
  {
    rotationForces = Vector3.zero;

    if (rigidbody)
    {
      rigidbody.constraints = PhysicsConstraints;
      rigidbody.velocity = Vector3.zero;
      rigidbody.angularVelocity = Vector3.zero;
    }

    ExternalVelocity = Vector3.zero;
    ExternalTorque = Vector3.zero;
    LastVelocity = Vector3.zero;
    lastTorque = Vector3.zero;
    hoverVelocity = Vector3.zero;
    hoverTorque = Vector3.zero;
    torqueBuffer = Vector3.zero;
    FireballMode = false;
  }

  /// <summary>
  /// Turrets are shown and hidden together with their owner.
  /// </summary>
  private void OnEnable()
  {
    foreach (AIShip turret in Turrets)
    {
      turret.gameObject.SetActive(true);
    }
  }

  private void OnDisable()
  {
    foreach (AIShip turret in Turrets)
    {
      turret.gameObject.SetActive(false);
    }
  }
  #endregion

  #region Movement
  #region Sync
  /// <summary>
  /// Serialized movement type read only in Awake to choose rigidbody mass; the rest of the class
  /// reads ShipData.movementType.
  /// </summary>
  public MovementTypes movementType;
  public float maxBankAngle;
  public float maxPitchAngle;
  /// <summary>
  /// Set by Move and cleared in LateUpdate; the engine glows and engine sound read it as "moving".
  /// </summary>
  bool strafePacketRecievedThisFrame;
  /// <summary>
  /// Visual offset and tilt of ModelRoot for hover ships, decayed each frame; ResetPhysics zeroes
  /// them.
  /// </summary>
  Vector3 hoverVelocity;
  Vector3 hoverTorque;
  Vector3 hoverAngles;

  bool _crashMode = false;

  public bool CrashMode
  {
    get
    {
      return _crashMode;
    }

    set
    {
      _crashMode = value;
    }
  }

  bool _fireballMode = false;

  public bool FireballMode
  {
    get
    {
      return _fireballMode;
    }

    set
    {
      _fireballMode = value;

      if (value)
      {
        // Enabling stores the current velocity as external velocity, which fireball FixedUpdate
        // then holds.
        ExternalVelocity += Velocity;
      }
    }
  }
  #endregion

  #region Movement Feel

  /// <summary>
  /// Base frequency for all hover bobbing and leaning waves.
  /// </summary>
  public float HoverFrequency
  {
    get
    {
      return 3.75f;
    }
  }
  #endregion

  #region Steering
  /// <summary>
  /// Steers toward a world position with a speed factor.
  /// </summary>
  public void RegisterLookAt(Vector3 targetPos, float speed)
  {
    Vector3 dir = (targetPos - transform.position).normalized;
    LookRotate(dir, speed);
  }

  public void Move(Vector3 moveDir, float speedMod = 1f)
  {
    if (moveDir == Vector3.zero)
    {
      return;
    }

    // Shocked or frozen ships ignore movement; zero input is ignored before any flag is set.
    if (IsShocked || IsFrozen)
    {
      return;
    }

    strafePacketRecievedThisFrame = true;
    moveDir.Normalize();
    MovementPacket = moveDir * speedMod;
    // Moving makes noise radius 8, or 2 while cloaked.
    float noiseRadius = (!IsCloaked) ? 8f : 2f;
    MakeNoise(noiseRadius);
  }

  public bool IsAfterburning
  {
    get
    {
      return (afterburnTimer > 0f);
    }
  }

  /// <summary>
  /// Runs from 1 at activation to 0 at the end: a boost with 0.15 s of its 0.3 s left gives 0.5.
  /// </summary>
  public float AfterburnFactor
  {
    get
    {
      if (IsAfterburning)
      {
        return afterburnTimer / afterburnDuration;
      }
      else
      {
        return 0f;
      }
    }
  }

  float afterburnTimer;
  Vector3 dashDir;
  /// <summary>
  /// Extra deceleration factor during afterburn, used by DecayForces.
  /// </summary>
  float afterburnDecel = 2f;
  float afterburnSpeed = 3.56f;
  float afterburnCost = 22.5f;
  float afterburnActivationCost = 0.5f;
  /// <summary>
  /// Boost timer length; a held boost keeps it at exactly this value, which LateUpdate uses to tell
  /// a held boost from a released one.
  /// </summary>
  float afterburnDuration = 0.3f;
  List<Thruster> afterburnThrusters = new List<Thruster>(16);

  /// <summary>
  /// Blink and dash costs, impulses and timers; the dash speed also scales strafe while dashing.
  /// </summary>
  const float blinkCost = 30f;
  const float blinkSpeed = 900f;
  const float blinkDuration = 0.2f;
  const float dashCost = 25f;
  const float dashSpeed = 7f;
  const float dashDuration = 0.35f;

  /// <summary>
  /// Base cost by drive type, raised by weapon weight and reduced by afterburnCostReduction (capped
  /// at 100%). Example: dash 25 × 1.3 × 0.8 = 26.
  /// </summary>
  public float AfterburnCost
  {
    get
    {
      float cost = 0f;

      switch (Drive.DriveType)
      {
        case DriveTypes.Boost:
          cost = afterburnCost;
          break;
        case DriveTypes.Dash:
          cost = dashCost;
          break;
        case DriveTypes.Blink:
          cost = blinkCost;
          break;
      }

      cost *= 1f + WeaponWeightMod;
      cost *= 1f - Mathf.Min(1f, ShipModifier.afterburnCostReduction);
      return cost;
    }
  }

  /// <summary>
  /// One-shot drives. Dash needs movement input and cannot restart mid-dash; blink jumps forward.
  /// Only players pay matter.
  /// </summary>
  public void AfterburnDiscrete()
  {
    if (Drive.DriveType == DriveTypes.Dash)
    {
      if (IsAfterburning || MovementPacket == Vector3.zero)
      {
        return;
      }

      if (ShipClass == ShipClasses.Player)
      {
        if (Matter < AfterburnCost)
        {
          MasterAudio.PlaySoundAndForget("No Ammo");
          return;
        }
        else
        {
          Matter -= AfterburnCost;
        }
      }

      MakeNoise(32f);
      MasterAudio.PlaySound3DFollowTransformAndForget("Afterburn", transform);

      foreach (Thruster exhaust in afterburnThrusters)
      {
        exhaust.Activate();
      }

      // The dash impulse goes along the input direction without mass or decel scaling, and the
      // direction is kept for ApplyStrafe.
      AddExternalForce(MovementPacket * afterburnSpeed, false, false);
      AddHoverVelocity(MovementPacket * 1);
      dashDir = MovementPacket;
      afterburnTimer = dashDuration;
      afterburnActivatedThisFrame = true;

      if (ShipClass == ShipClasses.Player)
      {
        ScreenShaker.DoShake(transform.position, new ScreenShakeParams(30f, 0.1f, 4f * 3 * 2 * Time.deltaTime));
      }
    }
    else if (Drive.DriveType == DriveTypes.Blink)
    {
      // Blink has no input or cooldown check; only the player's matter limits it.
      if (ShipClass == ShipClasses.Player)
      {
        if (Matter < AfterburnCost)
        {
          MasterAudio.PlaySoundAndForget("No Ammo");
          return;
        }
        else
        {
          Matter -= AfterburnCost;
        }
      }

      afterburnActivatedThisFrame = true;
      MakeNoise(32f);
      MasterAudio.PlaySound3DFollowTransformAndForget("Afterburn", transform);
      // A 900-unit velocity change, which LimitForces caps at 40 in the same step.
      AddExternalForce(transform.forward * blinkSpeed, false, false);
      AddHoverVelocity(transform.forward * 1.5f);
      afterburnTimer = blinkDuration;
      // Counts as movement this frame so strafe and the engine effects run.
      Move(transform.forward);

      if (ShipClass == ShipClasses.Player)
      {
        ScreenShaker.DoShake(transform.position, new ScreenShakeParams(30f, 0.1f, 4f * 3 * 2 * Time.deltaTime));
      }
    }
  }

  /// <summary>
  /// Needs a drive; only Boost drives respond here.
  /// </summary>
  public void AfterburnContinous()
  {
    if (!Drive)
    {
      Debug.Log(name + " drive is null");
      return;
    }

    if (Drive.DriveType == DriveTypes.Boost)
    {
      if (ShipClass == ShipClasses.Player)
      {
        // The first frame of a press pays half AfterburnCost and later frames pay AfterburnCost
        // per second. Example: cost 22.5 → 11.25 up front, then 22.5/s.
        float cost = (afterburnActivatedThisFrame) ? AfterburnCost * Time.deltaTime : AfterburnCost * afterburnActivationCost;

        if (Matter < cost)
        {
          MasterAudio.PlaySoundAndForget("No Ammo");
          return;
        }
        else
        {
          Matter -= cost;
        }
      }

      if (!afterburnActivatedThisFrame)
      {
        MakeNoise(32f);
        MasterAudio.PlaySound3DFollowTransformAndForget("Afterburn", transform);

        foreach (Thruster exhaust in afterburnThrusters)
        {
          exhaust.Activate();
        }

        // The thruster FX are rebuilt on every new activation.
        ResetAfterburnerFX();
        InitAfterburnFX();

        AddExternalForce(transform.forward * afterburnSpeed, false, false);
        AddHoverVelocity(transform.forward * 0.5f);
      }
      else
      {
        MakeNoise(16f);
      }

      // Holding the button keeps the timer at full duration; LateUpdate starts counting down once
      // calls stop.
      afterburnTimer = afterburnDuration;
      afterburnActivatedThisFrame = true;

      // Forces forward movement so the boost pushes even without steering input.
      Move(transform.forward);

      if (ShipClass == ShipClasses.Player)
      {
        ScreenShaker.DoShake(transform.position, new ScreenShakeParams(30f, 0.1f, 4f * 3 * 2 * Time.deltaTime));
      }
    }
  }

  bool afterburnActivatedThisFrame = false;

  /// <summary>
  /// Assumes engineGlows lines up index by index with the model's engine glow data, as
  /// InitEngineGlows builds it.
  /// </summary>
  void InitAfterburnFX()
  {
    for (int i = 0; i < ShipData.modelData.engineGlows.Count; i++)
    {
      Vector3 pos = engineGlows[i].transform.position;
      float size = ShipData.modelData.engineGlows[i].size;
      Thruster afterburn = Thruster.Create(pos, ModelRoot.rotation, ModelRoot, size / 4, ShipColors.fx.Color);
      afterburnThrusters.Add(afterburn);
      afterburn.Activate();
    }
  }

  private void ResetAfterburner()
  {
    afterburnActivatedThisFrame = false;
    afterburnTimer = 0f;
    ResetAfterburnerFX();
  }

  private void ResetAfterburnerFX()
  {
    foreach (Thruster ex in afterburnThrusters)
    {
      ex.Despawn();
    }

    afterburnThrusters.Clear();
  }
  #endregion

  #region Cloak
  bool cloakedThisFrame = false;
  public bool IsCloaked { get; private set; }
  Model cloakMesh;
  /// <summary>
  /// Must be called every frame; the first call hides the model, shows a cloak mesh and adds 0.25
  /// move speed, which Decloak removes.
  /// </summary>
  public void Cloak()
  {
    cloakedThisFrame = true;

    if (IsCloaked)
    {
      return;
    }

    IsCloaked = true;
    model.Hide();
    cloakMesh = Model.CreateCloakMesh(model, ShipColors.fx.Color, ModelRoot);
    shipModifier.moveSpeed += 0.25f;
    FXFlash.Create(transform.position, Vector3.up, transform, CollisionRadius * 9f, ShipColors.fx.Color);
    MasterAudio.PlaySound3DFollowTransformAndForget("Cloak", transform);
  }

  public void Decloak()
  {
    if (!IsCloaked)
    {
      return;
    }

    IsCloaked = false;
    cloakedThisFrame = false;
    model.Show();
    cloakMesh.Despawn();
    cloakMesh = null;
    shipModifier.moveSpeed -= 0.25f;
    FXFlash.Create(transform.position, Vector3.up, transform, CollisionRadius * 9f, ShipColors.fx.Color);
    MasterAudio.PlaySound3DFollowTransformAndForget("Deloak", transform);
  }

  void UpdateCloak()
  {
    if (!IsCloaked)
    {
      return;
    }

    // Firing, charging the primary, charging a jump or interacting breaks cloak at once.
    if ((Primary && (Primary.LastWeaponFire.LastFireTime == Time.time || Primary.ChargedThisFrame)) ||
      (Secondary && Secondary.LastWeaponFire.LastFireTime == Time.time) ||
      jumpChargedThisFrame || InteractedThisFrame)
    {
      Decloak();
    }

    // A frame without a Cloak call also ends the cloak.
    if (cloakedThisFrame)
    {
      cloakedThisFrame = false;
    }
    else
    {
      Decloak();
    }
  }

  void ResetCloak()
  {
    Decloak();
  }
  #endregion

  #region Fire
  public void AddFire(FireData fireData, WeaponPacket weaponPacket)
  {
    // Catching fire removes any chill or freeze.
    if (IsChilled)
    {
      ResetFreeze();
    }

    // A new fire replaces the tracked fire ID.
    FireID = Fire.Create(this, fireData, weaponPacket).ID;
  }

  public bool IsBurning
  {
    get
    {
      if (FireID >= 0)
      {
        Entity id = Entity.Get(FireID);

        if (id)
        {
          return true;
        }
        else
        {
          // A fire entity that no longer exists is forgotten here, in the getter.
          FireID = -1;
          return false;
        }
      }

      return false;
    }
  }

  void ResetFire()
  {
    if (IsBurning)
    {
      Entity id = Entity.Get(FireID);
      id.Despawn();
      FireID = -1;
    }
  }
  #endregion

  #region Freeze
  /// <summary>
  /// Stacks grow by each freeze hit's DamageMod. Any stack chills, halving move speed and turn
  /// acceleration. Above 2 the ship is frozen: no turning, moving or firing, and one eighth of
  /// normal deceleration.
  /// </summary>
  public float FreezeStackCount { get; private set; } = 0f;
  public bool IsChilled => FreezeStackCount > 0f;
  public bool IsFrozen => FreezeStackCount > 2f;
  WeaponPacket freezePacket;
  float freezeTimer;
  Model freezeShell;

  public void Freeze(WeaponPacket wp, ImpactPacket ip)
  {
    // Freezing puts out fire.
    if (IsBurning)
    {
      ResetFire();
    }

    freezePacket = wp;

    // The first stack creates the shell and FX and starts a 2 s timer (1 s for player, rival and
    // boss); later stacks only play a hit sound and do not extend the timer.
    if (FreezeStackCount == 0f)
    {
      FXFlash.Create(transform.position, Vector3.zero, null, CollisionRadius * 6f, wp.Color);
      FXShockwave.Create(transform.position, CollisionRadius * 4f, 0.25f, wp.Color * 0.75f);
      MasterAudio.PlaySound3DAtTransformAndForget("Freeze Hit", transform);
      freezeShell = Model.CreateFreezeShell(model, ModelRoot);
      float dur = 2f;

      if (ShipClass == ShipClasses.Player || ShipClass == ShipClasses.Rival || ShipClass == ShipClasses.Boss)
      {
        dur *= 0.5f;
      }

      freezeTimer = dur;
    }
    else
    {
      MasterAudio.PlaySound3DAtTransformAndForget("Damage", transform);
    }

    FreezeStackCount += ip.DamageMod;

    // Shell growth is the stored damage × 12 × stacks over current hull.
    float freezeStrength = (freezePacket.Damage * 12f) * FreezeStackCount / Hull;
    freezeShell.GrowFreezeShell(model, freezeStrength);
  }

  void UpdateFreeze()
  {
    if (!IsChilled)
    {
      return;
    }

    freezeTimer -= Time.deltaTime;

    // If the pending freeze damage already exceeds current health, the freeze ends this frame.
    if (freezePacket.Damage * FreezeStackCount > TotalHealth)
    {
      freezeTimer = 0f;
    }

    if (freezeTimer <= 0f)
    {
      if (FreezeStackCount > 0f)
      {
        // The damage lands with DamageMod equal to the stack count: 3 stacks of a 10-damage packet
        // → 30, with no hit direction, so no knockback or flanking bonus.
        ImpactPacket ip = new ImpactPacket(transform.position, Vector3.zero, Vector3.zero, gameObject.layer, transform.position, 5f, FreezeStackCount);

        // A killing shatter gets a large ice burst; otherwise only a small puff of ice.
        if (ApplyDamage(freezePacket, ip))
        {
          float radius = (1f + CollisionRadius) * 8f;
          FXFlash.Create(transform.position, Vector3.up, null, radius, freezePacket.Color);
          Debris.SpawnIceDebris(1f + FreezeStackCount + CollisionRadius, radius * 0.5f, transform.position, 4f, Vector3.zero, FXVelocity);
          FXShockwave.Create(transform.position, CollisionRadius + radius * 1.5f, 1f, freezePacket.Color * 0.5f);
          MasterAudio.PlaySound3DAtTransformAndForget("Freeze Hit", transform, 1f, 0.5f);
        }
        else
        {
          Debris.SpawnIceDebris(3f, CollisionRadius, transform.position, 2f, Vector3.zero, FXVelocity);
        }
      }

      ResetFreeze();
    }
  }

  void ResetFreeze()
  {
    FreezeStackCount = 0f;
    freezeTimer = 0f;

    if (freezeShell)
    {
      freezeShell.Despawn();
      freezeShell = null;
    }
  }

  /// <summary>
  /// Pushes out along the surface normal by move speed plus impact speed, divided by mass.
  /// </summary>
  public void ForcefieldKnockback(Vector3 point, Vector3 normal, Vector3 velocity)
  {
    AddExternalForce(normal * MoveSpeed + normal * velocity.magnitude, true, false);
    MasterAudio.PlaySound3DAtVector3AndForget("Barrier Impact", point);
    FXFlash.Create(point, normal, null, 4 * (0.5f + CollisionRadius), ShipColors.fx.Color);
  }

  public void HazardKnockback(Vector3 point, Vector3 normal)
  {
    // Subtracting the current velocity makes the result replace it: after the next FixedUpdate the
    // velocity is about normal × MoveSpeed.
    AddExternalForce(normal * MoveSpeed - Velocity, false, false);
  }
  #endregion

  #region Rangefinder
  Rangefinder rangefinder;

  /// <summary>
  /// Only one rangefinder exists per ship; Init adds it for players, and viewer mode, death and
  /// despawn remove it.
  /// </summary>
  void AddRangefinder()
  {
    if (rangefinder)
    {
      return;
    }

    rangefinder = Rangefinder.Create(transform.position, transform, ShipColors.fx.Color);
  }

  void RemoveRangefinder()
  {
    if (!rangefinder)
    {
      return;
    }

    rangefinder.Despawn();
    rangefinder = null;
  }
  #endregion

  #region Dodge
  private float DodgeCost
  {
    get
    {
      // Costs half a second of matter regen: 10 per second → 2 × 2.5 = 5.
      return MatterRegenRate * dodgeDuration * 2.5f;
    }
  }

  float dodgeSpeed = 1.35f;
  float dodgeDuration = 0.2f;
  float dodgeTimer;
  Vector3 dodgeDir;

  bool IsDodging
  {
    get
    {
      return (dodgeTimer > 0f);
    }
  }

  public void Dodge(Vector3 dir)
  {
    // No dodge during afterburn or without enough matter; matter is paid up front.
    if (IsAfterburning || DodgeCost > Matter)
    {
      return;
    }

    Matter -= DodgeCost;
    dodgeTimer = dodgeDuration;
    dodgeDir = Vector3.ProjectOnPlane(dir, Vector3.up).normalized;
  }

  void ApplyDodge()
  {
    if (!IsDodging)
    {
      return;
    }

    dodgeTimer -= Time.deltaTime;
    // Acceleration along the flattened dodge direction at 1.35 × move speed, applied each physics
    // step until the timer ends.
    Vector3 force = dodgeDir * dodgeSpeed * MoveSpeed;
    rigidbody.AddForce(force, ForceMode.Acceleration);

    // Any running tween on the model is cancelled, then a 360° roll over the dodge duration
    // starts.
    LeanTween.cancel(ModelRoot.gameObject);
    LeanTween.rotateAroundLocal(ModelRoot.gameObject, Vector3.forward, 360f, dodgeDuration).setEase(LeanTweenType.easeOutCubic);
  }

  private void ResetDodge()
  {
    dodgeTimer = 0f;
    LeanTween.cancel(ModelRoot.gameObject);
  }
  #endregion

  #region Jump
  public void ChargeJump()
  {
    if (!CanJump)
    {
      return;
    }

    // Each call adds deltaTime × 1.25, so the button must be held every frame; LateUpdate cancels
    // the charge on any frame it is missed.
    JumpCharge += jumpChargeRate * Time.deltaTime;
    jumpChargedThisFrame = true;

    if (!jumpFX)
    {
      jumpFX = FXJump.Create(transform, 4f, ShipColors.fx.Color);
      MasterAudio.PlaySound3DFollowTransformAndForget("Jump Beep", jumpFX.transform);
      MasterAudio.PlaySound3DFollowTransformAndForget("Jump Start", jumpFX.transform);
    }

    // The ring fills 12.5% faster than the charge, so it shows full a little before the jump.
    jumpFX.SetProgress(Mathf.Min(JumpCharge * 1.125f, 1f));

    if (JumpCharge >= 1f)
    {
      Jump();
    }
  }

  public void Jump()
  {
    if (JumpCharge < 0f)
    {
      return;
    }

    HasJumped = true;
    // Jumping puts the ship to sleep (hidden, FX cleared) and then resets the jump state.
    Sleep();
    ParticleFX.CreateFlash(transform.position, 24f, ShipColors.fx.Color);
    ParticleFX.CreateCorona(transform.position, 8f, ShipColors.fx.Color);
    LightFX.Create(transform.position, new LightFX.Params(0.5f, 12f, 12f), ShipColors.fx.Color, false);
    FXShockwave.Create(transform.position, 48f, 0.75f, ShipColors.fx.Color / 4f);
    MasterAudio.PlaySound3DAtVector3AndForget("Spawn", transform.position);
    MasterAudio.PlaySound3DAtVector3AndForget("Jump", transform.position);
    ScreenShaker.DoShake(transform.position, new ScreenShakeParams { duration = 0.5f, radius = 40f, strength = FXScale * 4f });
    ResetJump();
  }

  void ResetJump()
  {
    JumpCharge = 0f;
    jumpChargedThisFrame = false;
    CanJump = false;

    if (jumpFX)
    {
      jumpFX.Despawn();
      jumpFX = null;
    }
  }
  #endregion

  #region Velocity
  public void AddRecoilForce(float force)
  {
    // Kicks the ship back by 1.2 × force, scaled by deceleration.
    AddExternalForce(-transform.forward * force * 1.2f, false, true);

    if (ShipData.movementType == MovementTypes.Hover)
    {
      // Hover ships also get a back-and-down visual jolt, smaller for large ships and scaled by
      // terrain.
      Vector3 forceVel = transform.TransformDirection(new Vector3(0f, -0.15f, -1f) * force * 0.15f / CollisionRadius * TerrainModifier.hoverMod);
      AddHoverVelocity(forceVel);
    }
  }
  #endregion

  #region Hover
  /// <summary>
  /// Both adders divide by max(1, 1.25 × radius), so ships up to radius 0.8 get the full value and
  /// a radius-2 ship gets 40%.
  /// </summary>
  void AddHoverVelocity(Vector3 velocity)
  {
    //  Dynamically scale the velocity based on the ship's size
    hoverVelocity += velocity / Mathf.Max(1f, CollisionRadius * 1.25f);
  }

  void AddHoverTorque(Vector3 torque)
  {
    //  Dynamically scale the torque based on the ship's size
    hoverTorque += torque / Mathf.Max(1f, CollisionRadius * 1.25f);
  }

  void UpdateHoverVelocity()
  {
    if (!ShipData.modelData)
    {
      return;
    }

    //  Ignore offscreen ships until they reach screen.
    if (AI && !MathHelper.IsPositionInViewport(transform.position))
    {
      return;
    }

    // Crashing ships keep their current hover offset.
    if (CrashMode)
    {
      return;
    }

    if (State == StateTypes.Alive || State == StateTypes.Dying)
    {
      // Cosine waves offset by the ship ID keep ships from bobbing in sync; vertical bob reaches
      // up to ±0.45 before scaling.
      float x = Mathf.Cos(Time.time * HoverFrequency + ID);
      float y = Mathf.Cos((Time.time * HoverFrequency / 2) + ID) / 2;
      float z = Mathf.Cos((Time.time * HoverFrequency / 2) + 100 + ID);
      float w = Mathf.Cos((Time.time * HoverFrequency / 4) + 100 + ID);

      float magnitude = 0.3f;
      float dirMagnitude = 0.1f;
      float dirX = z * dirMagnitude;
      float dirZ = w * dirMagnitude;
      Vector3 finalDir = ModelRoot.TransformDirection(new Vector3(dirX, 0f, dirZ));
      float finalY = (x + y) * magnitude;

      // The bob is scaled by MoveDecell, the terrain hover modifier and deltaTime, then decayed by
      // the same deceleration.
      AddHoverVelocity(new Vector3(finalDir.x, finalY, finalDir.z) * 35f * MoveDecell * TerrainModifier.hoverMod * Time.deltaTime);
    }

    hoverVelocity = MathHelper.Decelerate(hoverVelocity, MoveDecell, Time.deltaTime);
    Vector3 newPos = hoverVelocity + Vector3.up * hoverHeight;

    // The model's offset from the body, including hover height, is capped at 1.5 units.
    newPos = Vector3.ClampMagnitude(newPos, 1.5f);
    ModelRoot.position = transform.position + newPos;
  }

  /// <summary>
  /// Tilt impulses decay with turn deceleration.
  /// </summary>
  void UpdateHoverTorque()
  {
    hoverTorque = MathHelper.Decelerate(hoverTorque, TurnDecell, Time.deltaTime);
  }

  /// <summary>
  /// Model tilt adds up banking from sideways velocity, pitch from forward velocity, cornering from
  /// rotationForces, layered noise and hit impulses, then clamps to the model's limits.
  /// </summary>
  void HoverLeaning()
  {
    if (IsDodging)
    {
      return;
    }

    float maxAngle = ShipData.modelData.maxBankAngle;
    float maxUpdown = ShipData.modelData.maxBankAngle / 4;

    Vector3 localVelocity = transform.InverseTransformDirection(Velocity);
    float bankZ = -localVelocity.x * maxAngle;
    float pitchX = (localVelocity.z) * maxUpdown;

    // The lean grows with deceleration and shrinks with top speed, so agile ships tilt more for
    // the same velocity.
    Vector3 xyz = new Vector3(pitchX, 0f, bankZ) * MoveDecell / (MoveSpeed / 50);

    //  Cornering
    Vector3 localAngularVelocity = transform.InverseTransformDirection(rotationForces);
    xyz.z += -localAngularVelocity.y * TurnDecell / ((TurnSpeed * TurnAccell) / 1150);

    //  Random
    float perl = Mathf.PerlinNoise(Time.time * HoverFrequency * 3, ID);
    float scale1 = Mathf.Cos(Time.time * HoverFrequency / 2 + ID);
    float scale2 = Mathf.Cos(Time.time * HoverFrequency / 2 / 4 + ID);
    float scale3 = Mathf.Cos(Time.time * HoverFrequency / 4 / 4 + 100 + ID);
    float scale4 = Mathf.Cos(Time.time * HoverFrequency / 6 / 4 + 300 + ID);
    float scale5 = Mathf.Cos(Time.time * HoverFrequency / 8 / 4 + 500 + ID);
    float scale6 = Mathf.Cos(Time.time * HoverFrequency + ID);
    // Noise roll grows with speed: at 30 units per second it is doubled.
    AddHoverTorque(Vector3.forward * (perl / 6 + scale1 / 2 + (scale2 + scale3 + scale4 + scale5) / 4 + scale6 / 3) * maxAngle * 1f * (1 + Velocity.magnitude / 30f) * Time.deltaTime);

    xyz += hoverTorque;
    // Pitch is limited to a quarter of the bank angle.
    xyz = new Vector3(Mathf.Clamp(xyz.x, -maxUpdown, maxUpdown), 0, Mathf.Clamp(xyz.z, -maxAngle, maxAngle));

    ModelRoot.transform.localRotation = Quaternion.Euler(xyz);
  }

  float hoverHeight = 0f;

  void UpdateHoverHeight()
  {
    // Half model height × scale − 1.25, floored at 0: extents 2 at scale 1 → 0.75.
    hoverHeight = Mathf.Max(0f, model.LocalBounds.extents.y * ModelRoot.localScale.y + -1.25f);
  }
  #endregion

  #region Strafe
  private void ApplyStrafe()
  {
    Vector3 movePush = Vector3.zero;

    if (MovementPacket != Vector3.zero)
    {
      // Steering accelerates at MoveSpeed in the input direction.
      movePush = MovementPacket * MoveSpeed;

      // During afterburn the push blends toward the drive's thrust as AfterburnFactor rises.
      // Example boost at factor 0.5: half the input push plus forward × MoveSpeed × 3.56 × 0.5.
      if (IsAfterburning)
      {
        switch (Drive.DriveType)
        {
          case DriveTypes.Boost:
          case DriveTypes.Blink:
            movePush = movePush * (1f - AfterburnFactor) + (transform.forward * MoveSpeed * afterburnSpeed * AfterburnFactor);
            break;
          case DriveTypes.Dash:
            movePush = movePush * (1f - AfterburnFactor) + (dashDir * MoveSpeed * dashSpeed * AfterburnFactor);
            break;
        }
      }

      rigidbody.AddForce(movePush, ForceMode.Acceleration);
    }
  }
  #endregion

  #endregion

  #region Visual Feedback
  FXFlameTrail damageTrail;

  /// <summary>
  /// The smoke trail appears below 50% hull and grows as hull drops: 25% hull → FXScale × (1 + 0.42
  /// × 2) ≈ 1.84 × FXScale. It is removed once hull is back at 50% or more.
  /// </summary>
  void UpdateDamageFX()
  {
    if (HullPercent < 0.5f)
    {
      float size = FXScale * (1f + Mathf.Pow(1f - HullPercent, 3f) * 2f);

      if (!damageTrail)
      {
        Vector3 pos = Vector3.zero;

        // The trail is attached at a random engine glow, or at the top of the model if there are
        // none.
        if (engineGlows.Count > 0)
        {
          pos = engineGlows.GetRandomElement().transform.position;
        }
        else
        {
          pos = ModelRoot.transform.position + ModelRoot.transform.up * (Size.y / 2);
        }

        damageTrail = FXFlameTrail.Create(pos, ModelRoot, size, 1f);
      }

      damageTrail.SetSize(size);
    }
    else if (damageTrail)
    {
      ResetDamageFX();
    }
  }

  void ResetDamageFX()
  {
    if (!damageTrail)
    {
      return;
    }

    damageTrail.Detach();
    damageTrail = null;
  }
  #endregion

  #region Engine Sound
  float enginePitch;
  float engineVolume;

  /// <summary>
  /// A looping 3D source fading linearly from 20 to 50 units; the clip is set later by
  /// LoadEngineSound.
  /// </summary>
  void InitEngineSound()
  {
    engineSound = gameObject.AddComponent<AudioSource>();
    engineSound.spatialBlend = 1f;
    engineSound.minDistance = 20f;
    engineSound.maxDistance = 50f;
    engineSound.dopplerLevel = 1f;
    engineSound.pitch = 1f;
    engineSound.loop = true;
    engineSound.playOnAwake = false;
    engineSound.rolloffMode = AudioRolloffMode.Linear;
  }

  void LoadEngineSound()
  {
    // Ships without engine sound data, or without a movement clip, stay silent.
    if (ShipData.engineSound)
    {
      enginePitch = ShipData.enginePitch;
      engineVolume = ShipData.engineSound.movementVolume;

      if (ShipData.engineSound.movement)
      {
        engineSound.outputAudioMixerGroup = ShipData.engineSound.mixerGroup;
        engineSound.clip = ShipData.engineSound.movement;
        engineSound.Play();
      }
      else
      {
        engineSound.Stop();
      }
    }
    else
    {
      engineSound.Stop();
    }
  }

  void UpdateEngineSound()
  {
    if (ShipData.engineSound && engineSound)
    {
      // Moving plays at full volume and pitch; idle drops to 75% volume and half pitch.
      float moveVolume = engineVolume * 0.75f;
      float movePitch = enginePitch * 0.5f;
      bool isMoving = strafePacketRecievedThisFrame;
      // Values move at 30 (moving) or 15 (idle) times their base per second, so changes take a
      // fraction of a second.
      float rate = (isMoving) ? 30 : 15;
      float volumeDelta = rate * engineVolume * Time.deltaTime;
      float pitchDelta = rate * enginePitch * Time.deltaTime;
      float targetVolume = (isMoving) ? engineVolume : moveVolume;
      float targetPitch = (isMoving) ? enginePitch : movePitch;
      engineSound.volume = Mathf.MoveTowards(engineSound.volume, targetVolume, volumeDelta);
      engineSound.pitch = Mathf.MoveTowards(engineSound.pitch, targetPitch, pitchDelta);

      // Restarts the loop if something stopped it, as MasterAudio.StopAllSoundsOfTransform can.
      if (!engineSound.isPlaying)
      {
        engineSound.Play();
      }
    }
  }
  #endregion

  #region Emote

  /// <summary>
  /// Attack emote cooldown.
  /// </summary>
  void UpdateEmote()
  {
    if (attackEmoteTimer > 0f)
    {
      attackEmoteTimer -= Time.deltaTime;
    }
  }

  float emotePitch;
  float emoteVolume;
  bool hasPlayedAlertEmote = false;
  float attackEmoteDelay = 5f;
  float attackEmoteTimer = 0f;
  /// <summary>
  /// Shared by all ships, so idle emotes are spaced across the whole fleet.
  /// </summary>
  static float lastIdleEmoteTime;
  const float minIdleEmoteDelay = 3f;

  public void IdleEmote()
  {
    float delay = Time.time - lastIdleEmoteTime;

    // Only considered within 3 s of the last idle emote by any ship, with a chance of elapsed time
    // / 10 per call: 2 s → 20%.
    if (delay <= minIdleEmoteDelay * 1f)
    {
      if (RndHelper.Bool(delay / 10f))
      {
        lastIdleEmoteTime = Time.time;
        Emote(EmoteTypes.Idle);
      }
    }
  }

  public void Emote(EmoteTypes emoteType)
  {
    if (!ShipData.emotes)
    {
      return;
    }

    switch (emoteType)
    {
      // The alert emote plays once per life and pushes the next attack emote back by 2–3 s.
      case EmoteTypes.Alert:
        if (hasPlayedAlertEmote)
        {
          return;
        }

        MasterAudio.PlaySound3DFollowTransformAndForget(ShipData.emotes.alert, transform, emoteVolume, emotePitch);
        attackEmoteTimer += UnityEngine.Random.Range(2f, 3f);
        hasPlayedAlertEmote = true;
        break;
      case EmoteTypes.Attack:
        // Attack emotes have a cooldown of 5–10 s.
        if (attackEmoteTimer > 0f)
        {
          return;
        }

        MasterAudio.PlaySound3DFollowTransformAndForget(ShipData.emotes.attack, transform, emoteVolume, emotePitch);
        attackEmoteTimer = attackEmoteDelay + UnityEngine.Random.Range(0f, attackEmoteDelay);
        break;
      // The death emote always plays when the data has emotes.
      case EmoteTypes.Death:
        MasterAudio.PlaySound3DFollowTransformAndForget(ShipData.emotes.death, transform, emoteVolume, emotePitch);
        break;
      case EmoteTypes.Idle:
        MasterAudio.PlaySound3DFollowTransformAndForget(ShipData.emotes.idle, transform, emoteVolume, emotePitch);
        break;
    }
  }

  void ResetEmote()
  {
    hasPlayedAlertEmote = false;
    attackEmoteTimer = 0f;
  }

  void InitEmote()
  {
    // The attack cooldown starts at a random 0–5 s, and the pitch comes from the data; elite and
    // boss setup later lower the pitch and raise the volume.
    attackEmoteTimer = UnityEngine.Random.Range(0f, attackEmoteDelay);
    emotePitch = ShipData.emotePitch;
    emoteVolume = 1f;
  }
  #endregion

  #region Model Size Properties
  /// <summary>
  /// Size-based multiplier for effects, extents magnitude / 2.5, set by UpdateFXScale.
  /// </summary>
  public float FXScale { get; private set; }

  /// <summary>
  /// Multiplier for engine glow size: Init sets it to 1 and ScaleAdd grows it.
  /// </summary>
  public float EngineScale { get; private set; }

  /// <summary>
  /// Full model size from the unrotated bounds; the damage trail uses its height.
  /// </summary>
  public Vector3 Size { get; private set; }

  /// <summary>
  /// Current world bounds of the model, read at the time of the call.
  /// </summary>
  public Bounds ModelBounds
  {
    get
    {
      return model.WorldBounds;
    }
  }
  #endregion
}
