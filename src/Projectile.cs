/*
 * Runs one pooled weapon projectile from spawn to despawn: Create takes an instance from the pool
 * and Init configures it from a WeaponData asset and a WeaponPacket, which supplies team, colour,
 * charge, source and modifiers. FixedUpdate runs a fixed order of physics steps (range, terrain,
 * grenade slowdown, collision, orb damage, distance, homing, steering, buffered velocity,
 * deceleration), while Update and LateUpdate handle lifetime, signals to ships, visual motion and
 * the proximity fuse. Hits go CollisionCheck → DoHit, which bounces, reflects, passes through or
 * detonates, while timed, range, fuse and external triggers go through Detonate. Both end in
 * DestroySelf, and hasDetonated plus deathTime stop a second detonation. Mines and grenades move
 * as physical bodies with an enabled collider; other types keep the collider off and find hits
 * with overlap and ray queries. OnDespawned clears every per-shot field so the pooled instance can
 * be reused.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class Projectile : Entity, IHittable
{
    /// <summary>
    /// Copy of the packet given to Init. Team, Color, Charge and SourceID are read from it
    /// throughout, and Reflect changes it when the projectile bounces off a reflecting hittable.
    /// </summary>
    private WeaponPacket weaponPacket = default;

    /// <summary>
    /// Child transform created once in Awake. The model and all attached effects hang from it, Init
    /// moves it up by the vertical offset, and UpdateArc can later swing it in a small circle.
    /// </summary>
    private Transform fxRoot;
    private Model model;
    private Light light;
    private AlloyAreaLight areaLight;
    private Material fxMaterial;
    /// <summary>
    /// Visual strength level. Model, flare, glow and ring sizes are multiplied by 1 + fxLevel *
    /// 0.05625; for example fxLevel 4 gives 1.225 times the base size.
    /// </summary>
    private float fxLevel;

    /// <summary>
    /// -1 means alive. DestroySelf sets it to Time.time, and IsDying compares against -1, so it
    /// must be put back to -1 when the instance is despawned.
    /// </summary>
    private float deathTime = -1f;
    /// <summary>
    /// Distance travelled as MoveSpeed times the step time, added once per fixed step. It is not
    /// measured from the rigidbody's real displacement, so bounces and slowdowns do not change it.
    /// </summary>
    private float curDist;
    /// <summary>
    /// Speed cap applied only by LimitForces, via ClampMagnitude.
    /// </summary>
    private float maxVelocityMag = 30f;
    [HideInInspector]
    private int bounceCount;
    /// <summary>
    /// Set on the first detonating event. Detonate and ReceiveDamage both return early once it is
    /// true, so one projectile never detonates twice.
    /// </summary>
    private bool hasDetonated;
    /// <summary>
    /// One second grace period, used in several places: source-collider ignore time, proximity fuse
    /// arming, the grenade slowdown check, and the IsExpiring window.
    /// </summary>
    public const float expireDelay = 1f;

    /// <summary>
    /// Effects created in InitFX. Particles are despawned together with the projectile, while
    /// trails are detached instead.
    /// </summary>
    private List<ParticleFX> particles = new List<ParticleFX>(16), trails = new List<ParticleFX>(16);
    private List<FXPulse> pulses = new List<FXPulse>(16);

    public MovementTypes movementType = MovementTypes.None;

    /// <summary>
    /// Two ShipDetector children created in Awake. aiAlerter feeds UpdateMine its list of nearby
    /// ships; proximityFuse is read by UpdateProximityFuse and calls OnNearbyShipDetected.
    /// </summary>
    private ShipDetector proximityFuse, aiAlerter;
    private TerrainModifier terrainModifier;
    private TrailFX trail;
    private FXWeaponTrail weaponTrail;
    private FXMissileFlare missileFlare;

    private WeaponData weaponData;
    /// <summary>
    /// Collider of the firing ship, set only for mines and grenades. Collision with it is ignored
    /// until ignoreSourceColliderTimer runs out, so the projectile does not hit its shooter as it
    /// spawns.
    /// </summary>
    private Collider sourceCollider;
    private float ignoreSourceColliderTimer;
    private Rigidbody rigidbody;

    /// <summary>
    /// homingThinkTimer counts down the seconds until the next target re-evaluation. homingDir is
    /// the direction to the target stored at that moment, and HomingTrack steers toward it until
    /// the next think.
    /// </summary>
    private float homingThinkTimer;
    private Vector3 homingDir;

    /// <summary>
    /// The last hittable the projectile passed through or bounced off without detonating. DoHit
    /// ignores the same hittable on later steps, so an overlapping target is not damaged every
    /// fixed step.
    /// </summary>
    private IHittable lastHittable;

    private const float collisionRadius = 0.5f;

    /// <summary>
    /// Turn input built up by Ship.TurnTowards during homing and random movement. ApplyTorque uses
    /// it up through Ship.InertialRotation.
    /// </summary>
    private Vector3 rotationForces;

    /// <summary>
    /// ringTrailTimer counts down travelled distance, not seconds. orbDamageTimer counts down
    /// seconds between orb damage ticks.
    /// </summary>
    private float ringTrailTimer, orbDamageTimer;

    /// <summary>
    /// velocityBuffer collects AddForce input until ApplyVelocity adds it to the rigidbody. lastVel
    /// and lastTorque hold the rigidbody's motion while the game is paused.
    /// </summary>
    private Vector3 torqueBuffer, velocityBuffer, lastVel, lastTorque;

    protected override PoolHelper.Types Pool => PoolHelper.Types.Projectile;
    public ProjectileTypes Type => weaponData.projectileData.type;

    /// <summary>
    /// Only mines report true, so homing logic elsewhere can treat them as targets.
    /// </summary>
    public bool AttractsHoming => Type == ProjectileTypes.Mine;
    public float Lifetime { get; private set; }
    public float Range { get; private set; }

    public bool IsPenetrable => true;
    public float AIAlertRadius => 10f;
    /// <summary>
    /// -1 when the weapon has no lifetime asset. UpdateLifetime then never expires the projectile
    /// by time.
    /// </summary>
    public float LifetimeMax => weaponData.lifetime ? weaponData.lifetime.value : -1f;

    /// <summary>
    /// Own projectiles become hittable by their owner after 0.3 s of life. CanHit checks this so
    /// shots spawned inside the shooter are not caught at once.
    /// </summary>
    public bool CanBeHitByOwner => this.Lifetime > 0.3f;
    public bool CanHitOwner { get; set; }

    /// <summary>
    /// Reset to 0 on despawn. Bounces with bounceReducesDamage multiply it by 0.85, and OrbDamage
    /// scales its tick by 1 + DamageMod.
    /// </summary>
    public float DamageMod { get; private set; }
    private MovementPreset Movement => this.weaponData.projectileData.movement;
    public float MoveSpeed { get; private set; }
    public float TurnSpeed { get; private set; }

    public SphereCollider Collider { get; private set; }

    /// <summary>
    /// True during the last second before LifetimeMax; for example with LifetimeMax 5, a Lifetime
    /// of 4.2 gives 5.2 &gt; 5. With LifetimeMax at -1 the sum is always larger, so it is true from
    /// spawn.
    /// </summary>
    public bool IsExpiring => this.Lifetime + expireDelay > this.LifetimeMax;

    /// <summary>
    /// Larger of the weapon radius and the area-of-effect radius; for example radius 1.5 with an
    /// AoE of 3 gives 3.
    /// </summary>
    public float DamageRadius
    {
        get
        {
            float result = this.weaponData.radius.value;

            if (this.weaponData.areaOfEffectData)
                result = Mathf.Max(result, this.weaponData.areaOfEffectData.radius.value);

            return result;
        }
    }

    /// <summary>
    /// Only orbs report a size for ships to dodge; it is passed into targeting events in Bounce.
    /// </summary>
    public float DodgeSize
    {
        get
        {
            if (this.Type == ProjectileTypes.Orb)
                return this.DamageRadius;
            else return 0f;
        }
    }

    /// <summary>
    /// Entity ID of the current homing target, or -1 for none.
    /// </summary>
    public int HomingTarget { get; set; }

    public bool IsDying => this.deathTime != -1f;

    public bool ReflectsAttacks => false;

    public float TotalHealth => 0f;

    /// <summary>
    /// Zero for grenades and mines, which are not range-limited. Otherwise it is range.value minus
    /// curDist (for example 40 - 15 = 25). It uses the base range, not the randomized Range.
    /// </summary>
    public float RemainingTravelDistance
    {
        get
        {
            if (this.Type == ProjectileTypes.Grenade || this.Type == ProjectileTypes.Mine)
                return 0f;

            return this.weaponData.range.value - this.curDist;
        }
    }

    /// <summary>
    /// Awake always adds a Rigidbody, so the rigidbody branches are the ones used. The setter moves
    /// through MovePosition rather than writing the transform.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            if (rigidbody)
                return this.rigidbody.position;
            else return this.transform.position;
        }
        private set
        {
            if (rigidbody)
                this.rigidbody.MovePosition(value);
            else this.transform.position = value;
        }
    }

    public Quaternion Rotation
    {
        get
        {
            if (rigidbody)
                return this.rigidbody.rotation;
            else return this.transform.rotation;
        }
        private set
        {
            if (rigidbody)
                this.rigidbody.MoveRotation(value);
            else this.transform.rotation = value;
        }
    }

    /// <summary>
    /// Any damage or force hitting the projectile itself. If it has already detonated or is dying
    /// nothing happens. Positive damage detonates it, and non-zero force nudges it through the
    /// velocity and torque buffers. It always returns true.
    /// </summary>
    public bool ReceiveDamage(WeaponPacket wp, ImpactPacket ip)
    {
        if (this.hasDetonated || IsDying) return true;

        if (wp.Damage > 0)
        {
            // Enemy hits detonate facing back toward the attacker; same-team hits keep the
            // attack's direction.
            var forward = (wp.Team != this.Team) ? -ip.Dir : ip.Dir;
            this.Detonate(forward);
            MasterAudio.PlaySound3DAtTransformAndForget("Projectile Hit", this.transform);
        }

        if (wp.Force != 0)
        {
            // The push is the hit direction flattened onto the horizontal plane and scaled by
            // force and the impact's damage modifier. AddForce then divides by mass. ApplyVelocity
            // only uses the buffer for mines and grenades.
            var force = Vector3.ProjectOnPlane(ip.Dir, Vector3.up).normalized * wp.Force * ip.DamageMod;
            this.AddForce(force, true);

            // Torque comes from the unflattened hit direction. AddTorque keeps only its Y part.
            var torque = MathHelper.VelocityToTorque(ip.Dir * wp.Force) * ip.DamageMod;
            this.AddTorque(torque, true);
        }

        return true;
    }

    public short Team => weaponPacket.Team;
    public Color Color => weaponPacket.Color;

    // ==================================== INIT ====================================

    private void Awake()
    {
        // Components are added once per pooled instance here. Init later changes them for each
        // shot.
        this.gameObject.layer = Layers.ValueToID[Layers.Value.Projectile];

        this.rigidbody = this.gameObject.AddComponent<Rigidbody>();
        // Continuous dynamic detection keeps fast-moving bodies from passing through thin
        // colliders. Freezing X and Z rotation leaves only yaw, which matches the horizontal-only
        // forces.
        this.rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        this.rigidbody.constraints =
            RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        this.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

        // No drag and no gravity, so speed changes only through code: DecayForces, the velocity
        // buffer, and the velocity rewrites in ApplyTorque, Bounce and Reflect.
        this.rigidbody.drag = 0f;
        this.rigidbody.angularDrag = 0f;
        this.rigidbody.useGravity = false;

        // A single solver iteration keeps the simulation cost low for many small bodies.
        this.rigidbody.solverIterations = 1;
        this.rigidbody.solverVelocityIterations = 1;

        // The sphere collider stays disabled for every type except mines and grenades; Init turns
        // it on or off.
        this.Collider = this.gameObject.AddComponent<SphereCollider>();

        this.light = this.gameObject.AddComponent<Light>();
        this.light.shadows = LightShadows.None;
        this.light.intensity = 3f;
        this.light.range = 4f;
        this.areaLight = this.gameObject.AddComponent<AlloyAreaLight>();

        this.fxRoot = new GameObject("FX Root").transform;
        this.fxRoot.SetParent(this.transform, false);

        // Both detectors start disabled and are switched on per shot in Init.
        this.InitAIAlerter();
        this.InitProximityFuse();

        this.HomingTarget = -1;
    }

    /// <summary>
    /// Spawns the shared prefab from its pool at the given pose and configures it right away.
    /// Callers get a projectile that has already run its first collision check.
    /// </summary>
    public static Projectile Create(Vector3 pos, Quaternion rot, WeaponData wd, WeaponPacket wp, Material fxMaterial, float fxLevel, float verticalOffset = 0f, float lightIntensity = 1f)
    {
        var prefab = Singleton<SharedAssets>.Instance.fx.projectile;
        var projectile = PoolHelper.Get(prefab.Pool).Spawn(prefab.transform, pos, rot).GetComponent<Projectile>();
        projectile.Init(wd, wp, fxMaterial, fxLevel, verticalOffset, lightIntensity);
        return projectile;
    }

    /// <summary>
    /// Order matters here. The model must exist before its scale and material are set. MoveSpeed
    /// must be computed before the launch velocity and before InitFX, which sizes the missile flare
    /// from it. The collider mode is chosen before the final CollisionCheck, so a projectile
    /// spawned inside a target hits on its first frame.
    /// </summary>
    private void Init(WeaponData wd, WeaponPacket wp, Material fxMaterial, float fxLevel, float verticalOffset = 0f, float lightIntensity = 1f)
    {
        this.weaponData = wd;
        this.weaponPacket = wp;
        this.fxMaterial = fxMaterial;
        this.fxLevel = fxLevel;

        // Null when the source ID is not a ship; the inherited-velocity and ignore-collider steps
        // are skipped then.
        var source = Get(wp.SourceID) as Ship;

        if (wd.weaponFlags.noLight)
            this.light.enabled = false;
        else if (lightIntensity > 0f)
        {
            this.light.enabled = true;
            this.light.color = wp.Color;
            // Fragments pass 1 / count as lightIntensity, so four fragments each glow at 3 * 0.25
            // = 0.75 and together roughly match one projectile.
            this.light.intensity = 3f * lightIntensity;
        }
        else this.light.enabled = false;

        // Clears turn input and spin left over from the previous use of this pooled instance.
        this.rotationForces = Vector3.zero;
        this.rigidbody.angularVelocity = Vector3.zero;

        this.fxRoot.localPosition = new Vector3(0, verticalOffset, 0);
        this.model = Model.Create(wd.projectileData.model, this.fxRoot.position, this.transform.rotation, this.fxRoot, Layers.ValueToID[Layers.Value.Projectile]);

        if (wd.weaponFlags.randomizeZ)
        {
            var randRot = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
            this.model.transform.localRotation = randRot;
        }

        if (wd.weaponClass == WeaponClass.Primary)
        {
            // Primary shots grow with fxLevel; for example fxLevel 8 gives 1 + 8 * 0.05625 = 1.45
            // times scale.
            this.model.transform.localScale *= 1f + fxLevel * 0.05625f;
            this.model.SetSharedMaterial(fxMaterial);
        }

        // Without bounceData the count stays at the 0 set by OnDespawned.
        if (wd.bounceData)
            this.bounceCount = wd.bounceData.maxBounces;

        // AI shooters use aiSpeed. The modifier is a fraction added to 1; for example speed 20
        // with modifier 0.25 gives 25.
        this.MoveSpeed = !wp.AI ? this.weaponData.speed.value : this.weaponData.aiSpeed.value;
        this.MoveSpeed *= 1f + weaponPacket.WeaponModifier.projectileMoveSpeed;
        // Without a movement preset TurnSpeed is 0, which turns off ApplyTorque.
        this.TurnSpeed = (Movement == null) ? 0f : this.Movement.turnSpeed * (1f + weaponPacket.WeaponModifier.projectileTurnSpeed);

        this.rigidbody.velocity = this.transform.forward * this.MoveSpeed;

        this.InitFX(this.fxRoot.position, wd.projectileData, fxLevel);

        // A Range of 0 means UpdateRange never detonates by distance.
        if (this.weaponData.range)
        {
            this.Range = this.weaponData.range.value;
            if (this.weaponData.weaponFlags.randomizeRange)
                this.Range *= RndHelper.Mod(0.33f);
        }
        else this.Range = 0f;

        if (wd.projectileData.type == ProjectileTypes.Mine || wd.projectileData.type == ProjectileTypes.Grenade)
        {
            if (source)
            {
                // Collision with the shooter is ignored for expireDelay seconds. Update switches
                // it back on, or OnDespawned does if the projectile dies first.
                this.sourceCollider = source.Collider;
                Physics.IgnoreCollision(this.Collider, sourceCollider);
                this.ignoreSourceColliderTimer = expireDelay;
            }

            this.Collider.radius = collisionRadius;
            this.Collider.sharedMaterial = wd.projectileData.physicsMaterial;
            this.Collider.enabled = true;

            // Mines and grenades announce themselves to nearby ships within the 10 unit
            // AIAlertRadius.
            this.aiAlerter.Init(AIAlertRadius, null);

            // Only mines get a proximity fuse; contacts are handled in OnNearbyShipDetected.
            if (wd.projectileData.type == ProjectileTypes.Mine)
                this.proximityFuse.Init(expireDelay, OnNearbyShipDetected);

            // When the shooter is moving roughly along the firing direction (positive dot
            // product), its local forward speed is added, so a dropped mine or lobbed grenade is
            // not left behind.
            if (source)
            {
                var localVel = source.Velocity;
                if (Vector3.Dot(localVel.normalized, this.transform.forward) > 0f)
                    this.rigidbody.velocity += this.transform.forward * source.LocalVelocity.z;
            }
        }
        else
        {
            // Other types turn off both detectors and the collider, and find hits only through
            // CollisionCheck queries.
            this.aiAlerter.Disable();
            this.proximityFuse.Disable();
            this.Collider.enabled = false;
        }

        this.CollisionCheck();
    }

    /// <summary>
    /// Builds the attached visuals listed in the projectile data, all parented to fxRoot and tinted
    /// with the packet colour. Each one is torn down in OnDespawned.
    /// </summary>
    private void InitFX(Vector3 pos, ProjectileData pd, float fxLevel)
    {
        if (pd.fx.flareSize > 0f)
        {
            var scale = pd.fx.flareSize * (1f + fxLevel * 0.05625f);
            this.particles.Add(ParticleFX.CreateFlare(pos, scale, pd.fx.flareAlpha, this.Color, this.fxRoot));
        }

        if (pd.fx.glowSize > 0f)
        {
            var scale = pd.fx.glowSize * (1f + fxLevel * 0.05625f);
            this.particles.Add(ParticleFX.CreateGlow(pos, scale, this.Color, this.fxRoot));
        }

        if (pd.fx.dumbfireTrail)
            this.trails.Add(ParticleFX.CreateDumbfireTrail(pos, this.fxRoot));

        if (pd.fx.smokeTrail)
            this.trails.Add(ParticleFX.CreateSmokeTrail(pos, 1f, this.fxRoot));

        if (pd.fx.missileFlare)
            this.missileFlare = FXMissileFlare.Create(fxRoot, this.MoveSpeed, this.Color);

        if (pd.trailData)
        {
            this.trail = TrailFX.Create(pd.trailData, this.Color, pos, this.fxRoot);
            // Trail lifetime and weapon trail size are multiplied by the fxLevel-based factors
            // given here.
            this.trail.MultiplyLifetime(fxLevel * 0.225f);
        }

        if (pd.weaponTrail)
        {
            this.weaponTrail = FXWeaponTrail.Create(pos, this.fxRoot, pd.weaponTrail, this.Color);
            this.weaponTrail.MultiplySize(fxLevel * 0.05625f);
        }

        foreach (var pulse in pd.pulseData)
        {
            var fxPulse = FXPulse.Create(this.fxRoot, pulse, 1f, this.Color);
            this.pulses.Add(fxPulse);
        }
    }

    /// <summary>
    /// Spawns hit visuals and sound from ImpactData, each scaled by the charge-based size. Terrain
    /// hits are pushed 0.2 units out along the surface normal and never parented. Explosion, corona
    /// and flash get a zero normal unless the layer is terrain. Detonate passes layer -1, so it
    /// always takes the non-terrain path.
    /// </summary>
    public static void DoImpactFX(ImpactData id, Color color, float charge, Vector3 pos, Vector3 normal, int layer, Transform parent = null)
    {
        // Charge of zero or less keeps every effect at its base size.
        var chargeFXScale = (charge > 0) ? WeaponData.GetChargeFXScale(charge) : 1f;

        var normalNorm = Vector3.zero;
        if (layer == Layers.ValueToID[Layers.Value.Terrain])
        {
            pos += normal * 0.2f;
            normalNorm = normal;
        }

        // Terrain effects are never parented, even if the caller passed a parent transform.
        if (layer == Layers.ValueToID[Layers.Value.Terrain]) parent = null;

        if (id.explosionSize > 0f)
            FXExplosion.Create(pos, normalNorm, parent, id.explosionSize * chargeFXScale);

        if (id.ring)
            FXRing.Create(pos, normal, parent, id.ring, id.ringSize * chargeFXScale, color);

        if (id.coronaSize > 0f)
            FXCorona.Create(pos, normalNorm, parent, id.coronaType, id.coronaSize * chargeFXScale, color);

        if (id.flashSize > 0f)
            FXFlash.Create(pos, normalNorm, parent, id.flashSize * chargeFXScale, color);

        if (id.shockwaveSize > 0f)
            FXShockwave.Create(pos, id.shockwaveSize * chargeFXScale, 0.5f, color * 0.5f);

        if (id.screenShake > 0f)
            ScreenShaker.DoShake(pos, new ScreenShakeParams(30f, 0.1f, id.screenShake * chargeFXScale));

        if (id.debris)
        {
            // Integer Random.Range excludes its upper bound, so 2 to 4 debris pieces spawn.
            var debrisCount = UnityEngine.Random.Range(2, 5);
            Debris.SpawnDebris(debrisCount, 1.2f, pos, 4f, false, normal, Vector3.zero);
        }

        if (id.sparks)
            FXSparks.CreateCone(pos, normal, parent, 4f, Mathf.RoundToInt(id.sparkCount * chargeFXScale), id.sparks, color);

        // With a parent the sound follows that transform; otherwise it plays at the fixed point.
        if (parent)
            MasterAudio.PlaySound3DFollowTransformAndForget(id.impactSound, parent);
        else MasterAudio.PlaySound3DAtVector3AndForget(id.impactSound, pos);
    }

    /// <summary>
    /// Called at the top of FixedUpdate, before the pause check. On pause it stores velocity and
    /// spin and puts the body to sleep. After the pause it wakes the body, puts the stored values
    /// back and clears them.
    /// </summary>
    private void UpdateSleep()
    {
        if (GameManager.IsPaused)
        {
            if (!this.rigidbody.IsSleeping())
            {
                this.lastVel = this.rigidbody.velocity;
                this.lastTorque = this.rigidbody.angularVelocity;
                this.rigidbody.Sleep();
            }
            return;
        }

        if (this.rigidbody.IsSleeping())
        {
            this.rigidbody.WakeUp();
            this.rigidbody.velocity = this.lastVel;
            this.rigidbody.angularVelocity = this.lastTorque;
            this.lastVel = this.lastTorque = Vector3.zero;
        }
    }

    // ==================================== MOVEMENT ====================================

    public void AddForce(Vector3 force, bool useMass)
    {
        // Flattens the force onto the horizontal plane but keeps its full length; for example (3,
        // 4, 0) becomes (5, 0, 0). A purely vertical force becomes zero.
        force = Vector3.ProjectOnPlane(force, Vector3.up).normalized * force.magnitude;
        // Dividing by mass turns an impulse-like force into a velocity change before it is
        // buffered.
        if (useMass) force /= this.rigidbody.mass;
        this.velocityBuffer += force;
    }

    public void AddTorque(Vector3 torque, bool useMass)
    {
        // Only yaw torque is kept, to match the frozen X and Z rotation.
        torque.Set(0f, torque.y, 0f);
        if (useMass) torque /= rigidbody.mass;
        this.torqueBuffer += torque;
    }

    public void Scale(float scale)
    {
        this.transform.localScale = Vector3.one * scale;

        // Light range follows scale from its base of 4; for example scale 2 gives range 8.
        this.light.range = 4f * scale;
    }

    // ================================== COLLISIONS ==================================

    private void CollisionCheck()
    {
        if (IsDying) return;

        IHittable hittable = null;
        Vector3 point = Vector3.zero, normal = Vector3.zero;
        int layer = 0;
        Transform impactTransform = null;

        var hasHit = false;

        var mask = LayerMasks.AllShips | LayerMasks.Projectiles;

        // Shared static buffers; WarningSignal and Fragment refill the same cBuffers[0], so the
        // results here must be used before any of those run.
        var cBuffer = PhysicsHelper.cBuffers[0];
        var hBuffer = PhysicsHelper.hBuffers[0];

        var num = CollisionCast(this.Position, 0f, cBuffer, mask);
        for (int i = 0; i < num; i++)
        {
            if (CanHit(this.Collider, cBuffer[i], weaponPacket, this.CanHitOwner))
            {
                hasHit = true;

                hittable = cBuffer[i].GetComponent<IHittable>();

                // The overlap gives no contact point, so the projectile's own position stands in
                // as the impact point.
                point = this.transform.position;

                RaycastHit raycastHit;
                // A ray starting one unit behind the projectile and aimed along its heading finds
                // the surface normal. If the ray misses, the reversed heading is used.
                var knockbackRay = new Ray(this.transform.position - this.transform.forward, this.transform.forward);
                bool foundNormal = cBuffer[i].Raycast(knockbackRay, out raycastHit, Mathf.Infinity);
                if (foundNormal) // exact normal
                    normal = raycastHit.normal;
                else normal = -this.transform.forward;

                layer = cBuffer[i].gameObject.layer;
                impactTransform = cBuffer[i].transform;

                break;
            }
        }

        if (!hasHit)
        {
            if (this.Type != ProjectileTypes.Mine && this.Type != ProjectileTypes.Grenade)
            {
                mask = LayerMasks.Terrain;

                // The ray reaches only as far as this step's movement; for example MoveSpeed 30
                // with a 0.02 s step checks 0.6 units ahead. Mines and grenades skip it because
                // they hit terrain through their physical collider.
                num = CollisionRay(this.Position, this.transform.forward, this.MoveSpeed * Time.deltaTime, hBuffer, mask);
                for (int i = 0; i < num; i++)
                {
                    if (CanHit(this.Collider, hBuffer[i].collider, weaponPacket, this.CanHitOwner))
                    {
                        hasHit = true;

                        hittable = hBuffer[i].collider.GetComponent<IHittable>();
                        point = hBuffer[i].point;
                        normal = hBuffer[i].normal;
                        layer = hBuffer[i].transform.gameObject.layer;
                        impactTransform = hBuffer[i].collider.transform;

                        break;
                    }
                }
            }
        }

        if (hasHit)
        {
            var ip = new ImpactPacket(point, this.transform.forward, normal, layer, impactTransform.position, MoveSpeed);
            this.DoHit(ip, hittable, impactTransform);
        }
    }

    /// <summary>
    /// Resolves one hit into one of four outcomes. Same-team mines touching are ignored. A hittable
    /// that reflects sends the projectile back. Any other hittable takes damage and the projectile
    /// either bounces, passes through, or detonates. A collider with no hittable is treated as a
    /// wall, where the projectile bounces or is destroyed.
    /// </summary>
    private void DoHit(ImpactPacket ip, IHittable hittable, Transform impactTransform)
    {
        // touching your own mine
        if (this.Type == ProjectileTypes.Mine && impactTransform.gameObject.layer == Layers.ValueToID[Layers.Value.Projectile])
        {
            // Assumes anything on the projectile layer carries a Projectile component.
            var proj = impactTransform.GetComponent<Projectile>();
            if (proj.Type == ProjectileTypes.Mine && proj.Team == Team) return;
        }

        // Hitting the same hittable as last time does nothing, which stops a penetrating or
        // bouncing shot from re-hitting while it still overlaps.
        if (hittable != null && hittable != this.lastHittable) // hit something that can take damage
        {
            if (hittable.ReflectsAttacks)
            {
                // The reflector still receives the packet, then the projectile turns around
                // without detonating.
                hittable.ReceiveDamage(this.weaponPacket, ip);
                this.Reflect(hittable.ID, hittable.Team, ip);
            }
            else
            {
                var detonates = true;

                // Even when CanBounce allows it, the projectile bounces only off level, dynamic
                // level and interactable layers; on any other layer it stays a detonation
                // candidate.
                if (Weapon.CanBounce(this.weaponData.bounceData, this.bounceCount, this.Lifetime, this.transform.forward, ip.Point, ip.Normal))
                {
                    switch (impactTransform.gameObject.layer)
                    {
                        case LayerHelper.level:
                        case LayerHelper.dynamicLevel:
                        case LayerHelper.interactable:
                            this.Bounce(ip.Point, ip.Normal);
                            detonates = false;
                            break;
                    }
                }

                // Damage is applied whether or not the projectile bounces.
                hittable.ReceiveDamage(this.weaponPacket, ip);

                // A bounced projectile survives. Otherwise terrain always stops the projectile,
                // and a non-penetrating weapon always detonates.
                detonates = detonates && (!weaponData.damageFlags.penetrate || ip.Layer == Layers.ValueToID[Layers.Value.Terrain]);
                if (detonates) this.hasDetonated = true;

                // The 0.25 splash is applied on every hittable contact, including penetrations and
                // bounces, not only on detonation.
                Weapon.SplashDamage(ip.Point, this.weaponPacket, 0.25f);

                if (this.weaponData.areaOfEffectData)
                    AreaOfEffect.Create(this.weaponData.areaOfEffectData, this.weaponPacket, ip.Point);

                if (this.weaponData.gravityWellData)
                    GravityWell.Create(ip.Point, this.weaponData.gravityWellData, this.weaponPacket.SourceID);

                if (this.weaponData.fireData)
                    Fire.CreateBurst(ip, this.weaponData.fireData, this.weaponPacket);

                // Impact effects play only when the weapon has a radius or the hit was on terrain;
                // plain direct hits stay silent here.
                if (this.weaponData.radius || ip.Layer == Layers.ValueToID[Layers.Value.Terrain])
                    DoImpactFX(this.weaponData.impactData, this.Color, this.weaponPacket.Charge, ip.Point, ip.Normal, ip.Layer, impactTransform);

                if (this.weaponData.fragmentData)
                {
                    var fragmentPoint = ip.Point;
                    // For a ship hit, fragments start on the ship's collision sphere facing the
                    // projectile: centre plus CollisionRadius toward it. For example, radius 2
                    // with the projectile 5 units east gives a point 2 units east of the centre.
                    if (ip.Layer == Layers.ValueToID[Layers.Value.Ship])
                    {
                        var ship = hittable as Ship;
                        fragmentPoint = ship.transform.position + (this.transform.position - ship.transform.position).normalized * ship.CollisionRadius;
                    }
                    Fragment(fragmentPoint, ip.Normal, ip.Layer, this.weaponData.fragmentData);
                }

                if (this.weaponData.decalData)
                    FXDecal.Create(this.transform.position + Singleton<LevelGenerator>.Instance.FloorOffset, Vector3.up, this.weaponData.decalData, this.Color);

                // A surviving projectile remembers this hittable so the next steps ignore it.
                if (!detonates) this.lastHittable = hittable;

                if (detonates) DestroySelf(ip.Point, true);
            }
        }
        else if (hittable == null) // hit a wall or terrain
        {
            // With no bounces left, splash damage and fragments are released before the bounce
            // test runs.
            if (this.bounceCount == 0)
            {
                hasDetonated = true;
                Weapon.SplashDamage(ip.Point, weaponPacket, 0.25f);
                Fragment(ip.Point, ip.Normal, ip.Layer, weaponData.fragmentData);
            }

            // A bounce only plays impact effects for primary weapons. A non-bouncing wall hit runs
            // the full effect set and destroys the projectile.
            if (Weapon.CanBounce(this.weaponData.bounceData, this.bounceCount, this.Lifetime, this.transform.forward, ip.Point, ip.Normal))
            {
                this.Bounce(ip.Point, ip.Normal);

                if (this.weaponData.weaponClass == WeaponClass.Primary)
                    DoImpactFX(this.weaponData.impactData, this.Color, this.weaponPacket.Charge, ip.Point, ip.Normal, ip.Layer);
            }
            else
            {
                if (this.weaponData.areaOfEffectData)
                    AreaOfEffect.Create(this.weaponData.areaOfEffectData, this.weaponPacket, ip.Point + ip.Normal * 0.05f);

                if (this.weaponData.gravityWellData)
                    GravityWell.Create(ip.Point + ip.Normal * 0.05f, this.weaponData.gravityWellData, this.weaponPacket.SourceID);

                if (this.weaponData.fireData)
                    Fire.CreateBurst(ip.Point, ip.Dir, ip.Normal * 0.05f, this.weaponData.fireData, this.weaponPacket);

                DoImpactFX(this.weaponData.impactData, this.Color, this.weaponPacket.Charge, ip.Point + ip.Normal * 0.2f, ip.Normal, ip.Layer);

                if (this.weaponData.decalData)
                    FXDecal.Create(this.transform.position, ip.Normal, this.weaponData.decalData, this.Color);

                this.DestroySelf(ip.Point, true);
            }
        }
    }

    /// <summary>
    /// Rules are checked in order. The projectile's own collider is never hit. Terrain, shields and
    /// solid blockades are always hit. Other projectiles and ships follow the rules below, and any
    /// other layer is ignored.
    /// </summary>
    public static bool CanHit(Collider source, Collider c, WeaponPacket wp, bool canHitOwner)
    {
        // The source collider can be null, as when the shared buffers run the check without a
        // collider of their own.
        if (source && c == source) return false;

        if (c.gameObject.layer == Layers.ValueToID[Layers.Value.Terrain])
            return true;

        // hits energy barrier
        if (c.gameObject.layer == Layers.ValueToID[Layers.Value.Shield])
            return true;

        // hits a wall
        if (c.gameObject.layer == Layers.ValueToID[Layers.Value.Blockade] && !c.isTrigger)
            return true;

        if (c.gameObject.layer == Layers.ValueToID[Layers.Value.Projectile]) // hits other projectiles
        {
            var other = c.GetComponent<Projectile>();

            // if projectile is owned by sender, certain projectiles cannot be hit until at a lifetime threshold
            // (some projectiles will be spawned inside the collider of the sender to reduce aiming error)
            if (!other.CanBeHitByOwner && other.weaponPacket.SourceID == wp.SourceID) return false;

            // friendly fire only affects mines
            if (other.Team == wp.Team && other.Type != ProjectileTypes.Mine) return false;

            // Grenades are never struck by other projectiles, not even enemy ones, while enemy and
            // same-team mines can be.
            if (other.Type == ProjectileTypes.Grenade) return false;

            return true;
        }

        if (c.gameObject.layer == Layers.ValueToID[Layers.Value.Ship]) // hits ships
        {
            var s = c.GetComponent<Ship>();

            // A shooter is hit by its own projectile only when the caller allows owner hits or the
            // packet bypasses friendly fire.
            if (s.ID == wp.SourceID)
                return canHitOwner || wp.BypassFriendlyFire;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Fills the caller's buffer without allocating; the count is capped by the buffer length.
    /// </summary>
    public static int CollisionCast(Vector3 position, float radius, Collider[] buffer, int mask)
    {
        var num = Physics.OverlapSphereNonAlloc(position, radius, buffer, mask);
        return num;
    }

    public static int CollisionRay(Vector3 position, Vector3 forward, float dist, RaycastHit[] buffer, int mask)
    {
        var num = Physics.RaycastNonAlloc(position, forward, buffer, dist, mask);
        return num;
    }

    /// <summary>
    /// Called once per fixed step, so curDist grows by MoveSpeed times the fixed step time.
    /// </summary>
    private void TravelDistance()
    {
        curDist += this.MoveSpeed * Time.deltaTime;
    }

    // ==================================== UPDATE ====================================

    private void FixedUpdate()
    {
        this.UpdateSleep();

        if (GameManager.IsPaused)
            return;

        this.UpdateRange();
        this.UpdateTerrain();
        this.UpdateGrenade();
        this.CollisionCheck();
        this.OrbDamage();
        this.TravelDistance();
        this.HomingAcquire();
        this.HomingTrack();
        this.RandomMovement();
        this.ApplyTorque();
        this.ApplyVelocity();
        this.DecayForces();
    }

    private void Update()
    {
        if (GameManager.IsPaused)
            return;

        // Lifetime grows here per rendered frame, while curDist grows in FixedUpdate, so the two
        // clocks run on different updates.
        this.UpdateLifetime();
        this.UpdateMine();
        this.HomingSignal();
        this.WarningSignal();

        // After the grace period, collision with the shooter is switched back on and the reference
        // dropped so this runs once.
        if (this.ignoreSourceColliderTimer > 0f)
        {
            this.ignoreSourceColliderTimer -= Time.deltaTime;

            if (this.ignoreSourceColliderTimer <= 0f && sourceCollider)
            {
                Physics.IgnoreCollision(this.Collider, this.sourceCollider, false);
                this.sourceCollider = null;
            }
        }

        // Purely visual motion of the model and fxRoot; it does not move the rigidbody.
        this.Bob();
        this.FlightRotate();
        this.PhysicsRotate();
        this.UpdateArc();
        this.UpdateRingTrail();
    }

    // occurs after all update functions have been called: ensures ships don't misidentify an expiring mine/grenade due to velocity
    private void LateUpdate()
    {
        if (GameManager.IsPaused)
            return;

        // Grenade slowdown is checked again here after the frame's updates, in addition to
        // FixedUpdate.
        this.UpdateProximityFuse();
        this.UpdateGrenade();
    }

    /// <summary>
    /// Each frame, every ship the alerter sees gets this mine registered. The light then pulses
    /// between 1.5 and 4.5: the sine term goes from 0 to 1 times 3, with a period of about 2.1 s.
    /// </summary>
    private void UpdateMine()
    {
        if (this.Type != ProjectileTypes.Mine)
            return;

        foreach (var s in aiAlerter.NearbyShips)
            s.RegisterNearbyMine(this);

        if (this.Type == ProjectileTypes.Mine)
            this.light.intensity = 1.5f + 3f * (0.5f + Mathf.Sin(this.Lifetime * 3f) / 2f);
    }

    /// <summary>
    /// After the one-second grace period, a grenade detonates once its speed falls below 4 units
    /// per second.
    /// </summary>
    private void UpdateGrenade()
    {
        if (this.Type != ProjectileTypes.Grenade || this.Lifetime < expireDelay) return;

        // grenades detonate once they slow down
        if (this.rigidbody.velocity.magnitude < 4f)
            this.Detonate(this.transform.forward);
    }

    /// <summary>
    /// Only physical types read terrain. The modifier is updated by reference and later scales
    /// deceleration in DecayForces.
    /// </summary>
    private void UpdateTerrain()
    {
        if (this.Type != ProjectileTypes.Mine && this.Type != ProjectileTypes.Grenade) return;

        TerrainModifier.Update(this.transform.position, ref this.terrainModifier);
    }

    private void ResetTerrain()
    {
        this.terrainModifier = null;
    }

    /// <summary>
    /// Only mines and grenades use buffered forces; for other types the buffer is left untouched.
    /// Dying projectiles also ignore it.
    /// </summary>
    private void ApplyVelocity()
    {
        if (this.Type != ProjectileTypes.Grenade && this.Type != ProjectileTypes.Mine)
            return;

        if (this.velocityBuffer != Vector3.zero && !this.IsDying)
        {
            this.rigidbody.velocity += this.velocityBuffer;
            this.velocityBuffer = Vector3.zero;
        }
    }

    /// <summary>
    /// Needs a movement preset, a positive TurnSpeed and pending turn input. After the inertial
    /// rotation the velocity is realigned with the new heading: physical types keep their current
    /// speed, while the others are reset to MoveSpeed.
    /// </summary>
    private void ApplyTorque()
    {
        if (Movement && TurnSpeed > 0f && this.rotationForces != Vector3.zero)
        {
            Ship.InertialRotation(ref this.rotationForces, this.rigidbody, this.TurnSpeed, this.Movement.turnDecel);

            if (this.Type == ProjectileTypes.Grenade || this.Type == ProjectileTypes.Mine)
                this.rigidbody.velocity = this.transform.forward * this.rigidbody.velocity.magnitude;
            else this.rigidbody.velocity = this.transform.forward * this.MoveSpeed;
        }
    }

    /// <summary>
    /// Slows linear and angular velocity by the preset's rates, each multiplied by the terrain
    /// modifier's deceleration factor when one is active. The work is done by MathHelper.Decelerate
    /// with the fixed step time.
    /// </summary>
    private void DecayForces()
    {
        if (this.Movement)
        {
            if (Movement.moveDecel > 0f && this.rigidbody.velocity != Vector3.zero)
            {
                var movementDecel = this.Movement.moveDecel;
                if (this.terrainModifier != null) movementDecel *= terrainModifier.decellMod;

                rigidbody.velocity = MathHelper.Decelerate(rigidbody.velocity, movementDecel, Time.fixedDeltaTime, 71f);
            }

            if (Movement.turnDecel > 0f && this.rigidbody.angularVelocity != Vector3.zero)
            {
                var turnDecel = this.Movement.turnDecel;
                if (this.terrainModifier != null) turnDecel *= terrainModifier.decellMod;

                this.rigidbody.angularVelocity = MathHelper.Decelerate(rigidbody.angularVelocity, turnDecel, Time.fixedDeltaTime, 71f);
            }
        }
    }

    private void LimitForces()
    {
        this.rigidbody.velocity = Vector3.ClampMagnitude(this.rigidbody.velocity, maxVelocityMag);
    }

    /// <summary>
    /// A Range of 0 or less turns this off; otherwise the projectile detonates forward once curDist
    /// reaches Range.
    /// </summary>
    private void UpdateRange()
    {
        if (this.Range <= 0f) return;

        if (this.curDist >= this.Range)
            this.Detonate(this.transform.forward);
    }

    private void UpdateLifetime()
    {
        // Dying projectiles stop ageing, so expiry cannot run a second Detonate.
        if (IsDying) return;

        this.Lifetime += Time.deltaTime;

        // expire projectile after a time (for example mines, grenades)
        if (this.LifetimeMax != -1f && this.Lifetime > LifetimeMax)
            this.Detonate(this.transform.forward);
    }

    private void InitAIAlerter()
    {
        // Created once per pooled instance as a child and left disabled until Init configures it.
        var aiAlerterGO = new GameObject("AI Alerter");
        aiAlerterGO.transform.SetParent(this.transform, false);

        this.aiAlerter = aiAlerterGO.AddComponent<ShipDetector>();

        this.aiAlerter.Disable();
    }

    private void InitProximityFuse()
    {
        var proximityFuseGO = new GameObject("Proximity Fuse");
        proximityFuseGO.transform.SetParent(this.transform, false);

        this.proximityFuse = proximityFuseGO.AddComponent<ShipDetector>();

        this.proximityFuse.Disable();
    }

    /// <summary>
    /// Armed only after one second of life. It considers ships that are human-class or on another
    /// team and are valid mine targets. It detonates toward the first one with a clear line of
    /// sight and stops searching.
    /// </summary>
    private void UpdateProximityFuse()
    {
        if (!this.proximityFuse || IsDying || this.Lifetime < expireDelay) return;

        foreach (var ship in this.proximityFuse.NearbyShips)
        {
            if (ship.ShipClass == ShipClasses.Human || ship.Team != this.Team)
            {
                if (!ship.IsValidMineTarget) continue;

                // ray damage does not register collision tests with barriers, so those must be checked also
                var dir = ship.transform.position - this.Position;
                var raycast = Physics.Raycast(this.Position, dir, dir.magnitude, 65822);

                if (!raycast)
                {
                    this.Detonate(dir.normalized);
                    break;
                }
            }
        }
    }

    private void FlightRotate()
    {
        // Spins the model each frame around the flagged axes; the rigidbody and flight path are
        // unchanged.
        var flags = weaponData.weaponFlags;

        if (!flags.rotateX && !flags.rotateY && !flags.rotateZ)
            return;

        // Rates are degrees per second per unit of MoveSpeed. Scale is 2 for primary weapons,
        // times 1 + 2 * charge. For example MoveSpeed 20, primary, charge 0.5 gives scale 4, and
        // the Y spin becomes 14 * 20 * 4 = 1120 degrees per second.
        var scale = (weaponData.weaponClass == WeaponClass.Primary) ? 2f : 1f;
        scale *= 1f + weaponPacket.Charge * 2f;

        var x = (flags.rotateX) ? 8f * this.MoveSpeed * scale * Time.deltaTime : 0f;
        var y = (flags.rotateY) ? 14f * this.MoveSpeed * scale * Time.deltaTime : 0f;
        var z = (flags.rotateZ) ? 12f * this.MoveSpeed * scale * Time.deltaTime : 0f;

        model.transform.Rotate(x, y, z, Space.Self);
    }

    private void PhysicsRotate()
    {
        if (this.Type != ProjectileTypes.Grenade && this.Type != ProjectileTypes.Mine) return;

        // Yaw spin of the model grows with speed: 120 degrees per second at rest, plus 24 per unit
        // of speed; for example speed 5 gives 240.
        var speed = 120f * Time.deltaTime * (1f + this.rigidbody.velocity.magnitude / 5f);
        this.model.transform.rotation *= Quaternion.Euler(Vector3.up * speed);
    }

    private void Bob()
    {
        if (this.Type != ProjectileTypes.Grenade && this.Type != ProjectileTypes.Mine) return;

        // Vertical bob with amplitude 1/3 and a period of about 1.05 s. Adding the entity ID to
        // the time puts neighbouring mines out of step. It overwrites the model's local position
        // every frame.
        var bobPos = Mathf.Sin((this.ID + Time.time) * 6f) / 3f;
        this.model.transform.localPosition = new Vector3(0f, bobPos, 0f);
    }

    private void UpdateArc()
    {
        if (this.weaponData.projectileData.effectType != EffectTypes.Arc)
            return;

        var degrees = this.rigidbody.velocity.magnitude * 100;
        var t = (Time.time * degrees) + (this.ID * 100);

        // Moves fxRoot around a circle of radius 0.03 * fxLevel in its local XY plane, at velocity
        // magnitude times 100 degrees per second. For example fxLevel 10 gives a 0.3 unit radius.
        // This replaces the vertical offset set in Init.
        this.fxRoot.localPosition = Quaternion.Euler(0f, 0f, t) * Vector3.right * 0.03f * this.fxLevel;
    }

    private void UpdateRingTrail()
    {
        if (!this.weaponData.projectileData.ringTrailData) return;

        // The timer counts down distance, so rings appear every 1 / density units travelled;
        // density 2 gives a ring every 0.5 units. Alignments other than Forward and Up leave a
        // zero normal.
        this.ringTrailTimer -= this.MoveSpeed * Time.deltaTime;
        if (this.ringTrailTimer <= 0f)
        {
            var rtd = this.weaponData.projectileData.ringTrailData;

            this.ringTrailTimer = 1f / rtd.density;

            var fxNormal = Vector3.zero;
            switch (rtd.alignment)
            {
                case RingTrailData.Alignment.Forward: fxNormal = this.transform.forward; break;
                case RingTrailData.Alignment.Up: fxNormal = this.transform.up; break;
            }

            var scale = rtd.size * (1f + fxLevel * 0.05625f);
            if (weaponData.weaponFlags.charged)
                scale *= WeaponData.GetChargeFXScale(weaponPacket.Charge);

            FXRing.Create(this.transform.position, fxNormal, null, rtd.ring, scale, this.Color);
        }
    }

    // recalculate homing target
    private void HomingAcquire() {
        // Runs every thinkTime seconds. A target that can no longer be tracked is dropped, and the
        // next search waits an extra AcquireDelay. Fragmenting weapons older than 0.2 s detonate
        // within 20 units of their target. Once past homingDelay, a fresh target is chosen on
        // every think, so the projectile can switch targets, and its direction is stored.
        if (!this.weaponData.homingData || IsDying) return;

        this.homingThinkTimer -= Time.deltaTime;

        if (this.homingThinkTimer <= 0f)
        {
            this.homingThinkTimer = this.weaponData.homingData.thinkTime;

            // if current target can no longer be tracked, search for a new one
            if (this.HomingTarget >= 0)
            {
                var canTrack = Weapon.CanHomingTrackTarget(this.Position, this.transform.forward, this.HomingTarget, this.weaponData.homingData);
                if (!canTrack)
                {
                    this.HomingTarget = -1;
                    this.homingThinkTimer += weaponData.homingData.AcquireDelay;
                }
                // if close to splitting target, detonate early
                else if (weaponData.fragmentData && this.Lifetime >= 0.2f)
                {
                    var ship = Get(HomingTarget) as Ship;
                    var dist = Vector3.Distance(this.transform.position, ship.transform.position);
                    if (dist <= 20f)
                    {
                        this.Detonate(this.transform.forward);
                        return;
                    }
                }
            }

            // must have passed homing delay before searching again (switching also obeys this restriction)
            if (this.Lifetime < weaponData.homingData.homingDelay) return;

            // get new target
            this.HomingTarget = Weapon.GetHomingTarget(this.Position, this.transform.forward, this.Team, 0f, false);

            // cache homing direction
            if (this.HomingTarget >= 0)
            {
                var target = Entity.Get(this.HomingTarget);
                this.homingDir = target.transform.position - this.transform.position;
            }
        }
    }

    private void HomingTrack()
    {
        // Steers toward the direction stored at the last think, not the live position. The live
        // aim direction only feeds the optional dot-based turn speed scaling. It needs a movement
        // preset for turnAccel.
        if (!this.weaponData.homingData || IsDying || HomingTarget < 0) return;
        var turnSpeed = TurnSpeed;

        var target = Entity.Get(HomingTarget);
        if (target)
        {
            var aimDir = (target.transform.position - this.transform.position).normalized;
            var dot = Vector3.Dot(this.transform.forward, aimDir);
            if (this.weaponData.homingData.dotAffectsTurnSpeed)
                turnSpeed *= MathHelper.Compress(dot, 0.2f, 1f, 0f);

            Ship.TurnTowards(this.homingDir, this.transform.forward, ref this.rotationForces, turnSpeed, this.Movement.turnAccel, false);
        }
    }

    private void HomingSignal()
    {
        // Every frame the target ship is told it has an incoming homing projectile, so its evasion
        // logic sees it.
        if (!this.weaponData.homingData || IsDying) return;

        var target = Entity.Get(this.HomingTarget);
        if (target && target.gameObject.layer == Layers.ValueToID[Layers.Value.Ship])
        {
            var s = target as Ship;
            s.RegisterIncomingHomingProjectile(this);
        }
    }

    private void WarningSignal()
    {
        // Warns ships within 20 units that have a clear line to the projectile and did not fire
        // it; ships behind terrain or the shooter are skipped.
        if (!weaponData.weaponFlags.danger || IsDying) return;

        var num = Ship.GetNearbyShips(this.transform.position, 20f);

        for (int i = 0; i < num; i++)
        {
            var c = PhysicsHelper.cBuffers[0][i];

            var dirToShip = c.transform.position - this.transform.position;
            var mag = dirToShip.magnitude;

            // don't evade if ship is blocked by terrain
            if (Physics.Raycast(this.transform.position, dirToShip, mag, 65822)) continue;

            var s = c.GetComponent<Ship>();

            // don't evade if this was shot by the same ship
            if (s.ID == this.weaponPacket.SourceID) continue;

            s.RegisterDangerProjectile(this);
        }
    }

    // sways the heading from side to side over time
    private void RandomMovement()
    {
        if (!this.weaponData.weaponFlags.randomMovement || IsDying) return;

        // The sway frequency comes from the preset's turn speed times turn acceleration times 0.4,
        // with the entity ID shifting the phase. The target heading swings up to 90 degrees either
        // side of the current forward, so the path weaves continuously.
        var turnDelay = this.Movement.turnSpeed * this.Movement.turnAccel * 0.4f;
        var turnAngle = Mathf.Sin((Time.time + ID) * turnDelay) * 90f;

        var dir = Quaternion.Euler(0f, turnAngle, 0f) * this.transform.forward;
        Ship.TurnTowards(dir, transform.forward, ref rotationForces, TurnSpeed, Movement.turnAccel, false);
    }

    private void ResetHoming()
    {
        // Clears target, timer and direction so the next shot re-acquires on its first fixed step.
        this.HomingTarget = -1;
        this.homingThinkTimer = 0f;
        this.homingDir = Vector3.zero;
    }

    private void OrbDamage()
    {
        // Deals splash damage every 0.05 s around the orb, passing the source ID as an extra
        // argument. The factor is 2 * (1 + DamageMod) * 0.05, which is 0.1 per tick at DamageMod
        // 0, or 20 ticks per second.
        if (!this.weaponData.damageFlags.orb || IsDying) return;

        if (this.orbDamageTimer > 0f)
        {
            this.orbDamageTimer -= Time.deltaTime;
            return;
        }

        this.orbDamageTimer = 0.05f;

        Weapon.SplashDamage(this.transform.position, this.weaponPacket, 2f * (1f + this.DamageMod) * 0.05f, this.weaponPacket.SourceID);
    }

    /// <summary>
    /// Snaps to the impact point and picks a new heading. A homing bounce aims at a target found
    /// around the surface normal, tells a target ship about the shot, and flashes. Otherwise the
    /// heading is mirrored off the surface. Speed is kept, and damage and bounce count are reduced
    /// as configured.
    /// </summary>
    private void Bounce(Vector3 impactPoint, Vector3 impactNormal)
    {
        var homingTargetId = -1;

        this.Position = impactPoint;
        if (this.weaponData.bounceData.homing)
            homingTargetId = Weapon.GetHomingTarget(this.transform.position, impactNormal, this.Team, 0.1f, false);

        var rot = Quaternion.identity;
        if (homingTargetId >= 0)
        {
            var target = Entity.Get(homingTargetId);
            rot = Quaternion.LookRotation(target.transform.position - impactPoint);

            if (target.gameObject.layer == Layers.ValueToID[Layers.Value.Ship])
            {
                var s = target as Ship;
                s.LastTargetingEvent.Add(this.transform.forward, this.DodgeSize, 0f, this.RemainingTravelDistance, this.DodgeSize, this.transform.position, WeaponClass.Primary);
            }

            FXFlash.Create(this.Position, impactNormal, null, 4f, this.Color);
        }
        else
        {
            // Rotating the reversed heading 180 degrees about the normal mirrors it. For example a
            // normal of (1, 0, 0) and heading (-1, 0, 1) give -heading (1, 0, -1), which becomes
            // (1, 0, 1).
            rot = Quaternion.LookRotation(Quaternion.AngleAxis(180f, impactNormal) * -this.transform.forward);
        }

        this.transform.rotation = rot;
        this.rigidbody.velocity = (rot * Vector3.forward) * this.rigidbody.velocity.magnitude;

        if (weaponData.bounceData.bounceReducesDamage) DamageMod *= 0.85f;
        if (weaponData.bounceData.maxBounces > 0) bounceCount--;

        if (weaponData.bounceData.bounceImpact)
            DoImpactFX(weaponData.bounceData.bounceImpact, this.Color, this.weaponPacket.Charge, impactPoint, impactNormal, Layers.ValueToID[Layers.Value.Terrain]);

        // After a bounce, AI-fired projectiles may strike their owner; player-fired ones may not.
        this.CanHitOwner = this.weaponPacket.AI;
    }

    private void Reflect(int sourceId, short team, ImpactPacket ip)
    {
        // The packet itself is updated through its own Reflect before the heading is mirrored off
        // the hit normal at unchanged speed.
        this.weaponPacket.Reflect();
        MasterAudio.PlaySound3DAtVector3AndForget("Barrier Impact", this.transform.position);

        var rot = Quaternion.LookRotation(Quaternion.AngleAxis(180f, ip.Normal) * -this.transform.forward);
        this.transform.rotation = rot;
        this.rigidbody.velocity = this.transform.forward * this.rigidbody.velocity.magnitude;

        FXFlash.Create(this.transform.position, ip.Normal, null, 4f, this.Color);
    }

    /// <summary>
    /// Public trigger that detonates along the current heading; it is ignored once detonated or
    /// dying.
    /// </summary>
    public void RemoteDetonate()
    {
        this.Detonate(transform.forward);
    }

    /// <summary>
    /// Releases every detonation payload at the current position: splash, area effect, gravity
    /// well, fire, impact effects, decal and fragments. Layer -1 marks it as an airburst for both
    /// DoImpactFX and Fragment. Mines and grenades aim their effects upward and other types along
    /// their heading.
    /// </summary>
    private void Detonate(Vector3 impactNormal)
    {
        if (hasDetonated || IsDying) return;
        hasDetonated = true;

        Weapon.SplashDamage(this.Position, this.weaponPacket, 0.25f);

        if (this.weaponData.areaOfEffectData)
            AreaOfEffect.Create(this.weaponData.areaOfEffectData, this.weaponPacket, this.Position);

        if (this.weaponData.gravityWellData)
            GravityWell.Create(this.Position, this.weaponData.gravityWellData, this.weaponPacket.SourceID);

        if (this.weaponData.fireData)
            Fire.CreateBurst(this.transform.position, Vector3.zero, impactNormal, this.weaponData.fireData, this.weaponPacket);

        var impactFXDir = (this.Type != ProjectileTypes.Mine && this.Type != ProjectileTypes.Grenade) ? transform.forward : Vector3.up;
        DoImpactFX(this.weaponData.impactData, this.Color, this.weaponPacket.Charge, this.Position, impactFXDir, -1);

        if (this.weaponData.decalData)
            FXDecal.Create(this.transform.position + Singleton<LevelGenerator>.Instance.FloorOffset, Vector3.up, this.weaponData.decalData, this.Color);

        // Fragments are spawned before DestroySelf, because DestroySelf despawns this instance
        // and resets its rotation and data.
        var fragmentPoint = this.Position;
        Fragment(fragmentPoint, impactNormal, -1, this.weaponData.fragmentData);
        DestroySelf(this.Position, false);
    }

    /// <summary>
    /// Static list shared by all projectiles; Fragment clears it before each use.
    /// </summary>
    private static List<Ship> targetBuffer = new List<Ship>(32);
    private void Fragment(Vector3 impactPoint, Vector3 impactNormal, int impactLayer, FragmentData fragmentData)
    {
        // A missing asset means no fragments. Airburst fragments only spawn from detonations,
        // which pass layer -1, never from surface hits.
        if (!fragmentData) return;

        if (fragmentData.airburst && impactLayer >= 0)
            return;

        impactPoint += impactNormal * 0.05f;

        // always consume entire buffer (helps prevent targeting/evading conflicts)
        targetBuffer.Clear();

        // Fragment count includes the weapon modifier as an added fraction; for example 6 with 0.5
        // gives 9.
        int count = Mathf.RoundToInt(fragmentData.count * (1f + weaponPacket.WeaponModifier.fragmentCount));

        if (fragmentData.homing)
        {
            // A ship is added only if it is nearer than the last one added and lies in front of
            // the surface (dot of at least 0.1 with the normal). The list therefore runs
            // nearest-last, and the loop stops once it holds count ships.
            var oldDist = float.MaxValue;
            var num = Ship.GetNearbyEnemyShips(impactPoint, this.Team, 50f, true, true);
            for (int i = 0; i < num; i++)
            {
                if (PhysicsHelper.cBuffers[0][i])
                {
                    var target = PhysicsHelper.cBuffers[0][i].GetComponent<Ship>();

                    if (!Weapon.IsValidHomingTarget(Team, target.ID))
                        continue;

                    var dir = target.transform.position - impactPoint;
                    var dist = Vector3.SqrMagnitude(target.transform.position - impactPoint);

                    if (dist < oldDist)
                    {
                        var angle = Vector3.Dot(impactNormal, dir.normalized);
                        if (angle >= 0.1f)
                        {
                            oldDist = dist;
                            targetBuffer.Add(target);

                            if (targetBuffer.Count == count) break;
                        }
                    }
                }
            }
        }

        var spreadData = weaponData.fragmentData.weaponData.spreadData;
        if (targetBuffer.Count > 0)
        {
            var remainingCount = count;

            for (int i = 0; i < targetBuffer.Count; i++)
            {
                var t = targetBuffer[i];
                var dir = t.transform.position - impactPoint;

                // count divided by the target count is integer division before rounding. For
                // example 5 fragments over 2 targets gives 2 per target, and at least 1.
                var projectileCount = Mathf.Max(1, Mathf.RoundToInt(count / targetBuffer.Count));
                for (int j = 0; j < projectileCount; j++)
                {
                    var rot = Quaternion.LookRotation(dir, Vector3.up);
                    if (spreadData)
                        rot *= Weapon.GetSpreadRotation(spreadData, j, projectileCount);

                    var lightIntensity = 1f / count;
                    Projectile.Create(impactPoint, rot, fragmentData.weaponData, this.weaponPacket, this.fxMaterial, this.fxLevel, 0f, lightIntensity);
                }

                // register missile evade event
                var wd = fragmentData.weaponData;
                var overlap = wd.projectileData.type == ProjectileTypes.Orb ? wd.radius.value : 0f;
                // The evade event's travel is the base range when range is randomized, and 1.33
                // times it otherwise.
                var travel = wd.weaponFlags.randomizeRange ? wd.range.value : wd.range.value * 1.33f;
                t.LastTargetingEvent.Add(dir, overlap, 0f, travel, wd.radius.value, impactPoint, fragmentData.weaponData.weaponClass);

                remainingCount -= projectileCount;
                // Stops assigning targets once the planned fragments are used up.
                if (remainingCount <= 0) break;
            }
        }
        else
        {
            // Without targets, mines and grenades scatter along the normal. Other types keep their
            // heading when it points along the normal, and otherwise use the heading mirrored off
            // the surface, with spread spreading the copies.
            for (int i = 0; i < count; i++)
            {
                var dir = Vector3.zero;
                if (Type == ProjectileTypes.Mine || Type == ProjectileTypes.Grenade)
                {
                    dir = impactNormal;
                }
                else if (Vector3.Dot(transform.forward, impactNormal) > 0f)
                {
                    dir = transform.forward;
                }
                else
                {
                    dir = Quaternion.AngleAxis(180f, impactNormal) * -transform.forward;
                }

                var rot = Quaternion.LookRotation(dir, Vector3.up);

                if (spreadData)
                    rot *= Weapon.GetSpreadRotation(spreadData, i, count);

                Projectile.Create(impactPoint, rot, fragmentData.weaponData, weaponPacket, fxMaterial, fxLevel, 0f, 1f);
            }
        }

        MasterAudio.PlaySound3DAtVector3AndForget("Fragment", impactPoint);
    }

    /// <summary>
    /// Runs once per life. It moves to the impact point, lights it, tells the firing weapon when a
    /// mine dies, and stamps deathTime before despawning. For collided hits the light is offset
    /// back along the heading.
    /// </summary>
    private void DestroySelf(Vector3 impactPoint, bool hasCollided)
    {
        if (IsDying) return;

        this.transform.position = impactPoint;

        if (this.areaLight)
        {
            if (hasCollided)
                ImpactLighting(impactPoint, -transform.forward);
            else ImpactLighting(impactPoint, Vector3.zero);
        }

        if (this.Type == ProjectileTypes.Mine)
        {
            var weapon = Get(weaponPacket.WeaponID) as Weapon;

            if (weapon)
                weapon.OnMineDestroyed(this.ID);
        }

        this.deathTime = Time.time;
        this.Despawn();
    }

    public static void ImpactLighting(Vector3 pos, Vector3 normal)
    {
        // A non-zero normal lifts the light 0.2 units off the surface.
        if (normal != Vector3.zero) pos += normal * 0.2f;

        var lightParams = new LightFX.Params(0.3f, 4f, 4.5f);
        LightFX.Create(pos, lightParams, Colors.Damage.Color, false, null, true);
    }

    public void ForcefieldKnockback(Vector3 point, Vector3 normal, Vector3 velocity)
    {
        // The push along the normal is half MoveSpeed plus the incoming speed; for example
        // MoveSpeed 20 and speed 10 give 20 before mass is divided out. It only changes motion for
        // mines and grenades, through ApplyVelocity.
        AddForce(normal * this.MoveSpeed * 0.5f + normal * velocity.magnitude, true);
        MasterAudio.PlaySound3DAtVector3AndForget("Barrier Impact", point);

        FXFlash.Create(point, normal, null, 2f, this.Color);
    }

    private void OnCollisionEnter (Collision collision)
    {
        var layer = collision.gameObject.layer;
        // Physical contacts happen only for mines and grenades. Any ship layer in the mask is sent
        // to the same handler the proximity fuse uses.
        if ((LayerMasks.AllShips & (1 << layer)) > 0)
        {
            var ship = collision.gameObject.GetComponent<Ship>();
            OnNearbyShipDetected (ship);
        }
    }

    private void OnNearbyShipDetected (Ship ship)
    {
        // Only mines react, and only to valid enemy targets; the detonation points toward the
        // ship.
        if (Type == ProjectileTypes.Mine && ship.Team != this.Team && ship.IsValidMineTarget)
        {
            var dir = ship.transform.position - this.transform.position;
            this.Detonate(dir.normalized);
        }
    }

    /// <summary>
    /// Returns the instance to a clean state for its next Init. Motion, timers, flags, homing,
    /// terrain and damage state are reset, and collision with the shooter is switched back on.
    /// Trail, flare, particles and model are despawned, while the weapon trail, trails and pulses
    /// are detached instead.
    /// </summary>
    protected override void OnDespawned()
    {
        base.OnDespawned();

        this.velocityBuffer = Vector3.zero;
        this.torqueBuffer = Vector3.zero;

        this.rigidbody.velocity = Vector3.zero;
        this.rigidbody.angularVelocity = Vector3.zero;
        this.rotationForces = Vector3.zero;
        this.lastVel = Vector3.zero;
        this.lastTorque = Vector3.zero;

        this.Lifetime = 0f;
        this.ringTrailTimer = 0f;
        if (this.sourceCollider)
            Physics.IgnoreCollision(this.Collider, this.sourceCollider, false);
        this.ignoreSourceColliderTimer = -1f;
        this.sourceCollider = null;
        this.curDist = 0f;
        this.hasDetonated = false;
        this.deathTime = -1f;
        this.bounceCount = 0;
        this.DamageMod = 0f;
        this.orbDamageTimer = 0f;
        this.transform.rotation = Quaternion.identity;
        this.lastHittable = null;
        CanHitOwner = false;

        this.ResetHoming();
        this.ResetTerrain();

        if (this.rigidbody)
            this.rigidbody.velocity = Vector3.zero;

        if (this.trail)
        {
            this.trail.Despawn();
            this.trail = null;
        }

        if (this.missileFlare)
        {
            this.missileFlare.Despawn();
            this.missileFlare = null;
        }

        if (this.weaponTrail)
        {
            this.weaponTrail.Detach();
            this.weaponTrail = null;
        }

        foreach (var particle in this.particles)
            particle.Despawn();

        particles.Clear();

        foreach (var trail in this.trails)
            trail.Detach();

        trails.Clear();

        foreach (var pulse in this.pulses)
            pulse.Detach();

        pulses.Clear();

        if (this.model)
            this.model.Despawn();
    }

    public enum MovementTypes
    {
        None = 0,
        Uniform = 1,
        Perlin = 2,
        Sin = 3,
        Cos = 4,
    }
}
