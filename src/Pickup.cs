/*
 * A pooled world pickup that carries one PickupData. Create takes an instance from the pickup
 * pool, and Init builds its models, type glow, particles, light, lifetime and drop velocity from
 * that data. While the pickup is active, Update counts down its lifetime and spins and bobs the
 * model root, and FixedUpdate slows the rigidbody using terrain-adjusted deceleration. OnDespawned
 * despawns the models, particles and stored effects and resets velocity, trigger and lock, so the
 * next Create starts from an empty model list. Wake and Sleep add and remove the particle glow in
 * between.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;


public class Pickup : Entity
{
    //-------------------------------------------------
    #region Public - Properties.
    public PickupData PickupData { get; private set; }
    public Rigidbody Rigidbody { get; private set; }
    public Trigger Trigger { get; private set; }
    /// <summary>
    /// A countdown in seconds that callers set. Update lowers it while it is above zero, and
    /// OnDespawned zeroes it.
    /// </summary>
    public float PickupLock { get; set; }
    #endregion


    //-------------------------------------------------
    #region Private - Globals.
    private static Bounds boundsBuffer = new Bounds();

    private Light light;
    private AlloyAreaLight areaLight;

    private Transform modelRoot;
    /// <summary>
    /// Seconds left, or -1 for data that does not despawn, which switches off the countdown in
    /// Update.
    /// </summary>
    private float lifetime;
    private float rotationSpeed;
    private float bobFreq;

    /// <summary>
    /// Models are parented to modelRoot and cleared only in OnDespawned, so Init on a reused
    /// instance appends to an empty list.
    /// </summary>
    private List<Model> models = new List<Model>(4);
    private List<ParticleFX> particles = new List<ParticleFX>(8);
    private FXGeneric glow;

    /// <summary>
    /// Effect started two seconds before expiry; it is kept so OnDespawned can remove it.
    /// </summary>
    private FXSpawn despawnFX;

    private TerrainModifier terrainModifier;
    #endregion

    
    //-------------------------------------------------
    #region Awake.
    private void Awake()
    {
        gameObject.layer = LayerHelper.pickup;

        // - PHYSICS - //
        Rigidbody = gameObject.AddComponent<Rigidbody>();
        Rigidbody.freezeRotation = true;
        // Y position and rotation are frozen, so pickups slide only on the horizontal plane. Drag
        // is zero because FixedUpdate applies its own deceleration.
        Rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
        Rigidbody.drag = 0;
        Rigidbody.angularDrag = 0;
        // Continuous collision detection keeps fast-thrown pickups from passing through colliders.
        Rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;

        Trigger = new Trigger();

        SphereCollider collider = gameObject.AddComponent<SphereCollider>();
        collider.material = SharedAssets.Instance.fx.physicsMaterial;
        collider.radius = 0.5f;

        // - LIGHTING & SHADOWING - //
        modelRoot = new GameObject("Model Root").transform;
        // Models, light and particles all hang off modelRoot, which Rotate and Bob move without
        // moving the rigidbody.
        modelRoot.SetParent(transform, false);

        light = modelRoot.gameObject.AddComponent<Light>();
        light.range = 2f;
        light.intensity = 2.5f;

        areaLight = modelRoot.gameObject.AddComponent<AlloyAreaLight>();
    }
    #endregion


    //-------------------------------------------------
    #region Entity Methods.
    protected override PoolHelper.Types Pool { get { return PoolHelper.Types.Pickup; } }
    #endregion


    //-------------------------------------------------
    #region Create.
    public static Pickup Create(PickupData pd, Vector3 pos, Ship source)
    {
        Pickup prefab = SharedAssets.Instance.fx.pickup;
        // Init must run on every spawn because OnDespawned clears the data-driven parts.
        Pickup go = PoolHelper.Get(prefab.Pool).Spawn(prefab.transform, pos, Quaternion.identity).GetComponent<Pickup>();
        go.Init(pd, source);

        return go;
    }

    private void Init(PickupData pd, Ship source)
    {
        PickupData = pd;
        // Data with its own mesh uses it directly; otherwise GeneratePickupModel builds one, and
        // it does so only for weapons.
        if (pd.model.mesh)
        {
            models.Add(Model.Create(PickupData.model, transform.position, transform.rotation, modelRoot, gameObject.layer));
        }
        else
        {
            GeneratePickupModel();
        }

        // The glow effect is chosen by pickup type. A bonus gets a glow only when it is a power
        // bonus.
        if (PickupData.Type == PickupTypes.Orbitor)
        {
            foreach (Model m in models)
            {
                m.SetTeamColor(Colors.PickupConsumeable.Color);
            }

            FXGeneric.CreateConsumableGlow(transform);
        }
        else if (PickupData.Type == PickupTypes.Weapon)
        {
            FXWeaponGlow.Create(transform, Colors.PickupConsumeable.Color);
        }
        else if (PickupData.Type == PickupTypes.Consumable)
        {
            FXGeneric.CreateConsumableGlow(transform);
        }
        else if (PickupData.Type == PickupTypes.Drone)
        {
            FXWeaponGlow.Create(transform, Colors.PickupConsumeable.Color);
        }
        else if (PickupData.Type == PickupTypes.Drive)
        {
            FXWeaponGlow.Create(transform, Colors.PickupConsumeable.Color);
        }
        else if (PickupData.Type == PickupTypes.Upgrade)
        {
            FXGeneric.CreateUpgradeGlow(transform);
        }
        else if (PickupData.Type == PickupTypes.Key)
        {
            FXGeneric.CreateKeyGlow(transform);
        }
        else if (PickupData.Type == PickupTypes.Bonus)
        {
            BonusData bd = PickupData as BonusData;

            if (bd.bonusType == BonusTypes.Power)
            {
                FXGeneric.CreateConsumableGlow(transform);
            }
        }

        // Non-despawning data gets -1, which Update treats as no countdown.
        lifetime = pd.Despawns ? pd.Lifetime : -1f;
        // Spin and bob speeds are randomized per pickup so nearby pickups do not move in step.
        rotationSpeed = 60f * RndHelper.Mod(0.5f);
        bobFreq = 3f * RndHelper.Mod(0.5f);

        AddParticles();

        Color lightColor = Colors.PickupConsumeable.Color;
        light.color = lightColor;
        light.enabled = pd.UseLight;

        // Without a source ship the pickup starts still; callers such as Loot.DoSecretDrops set
        // the velocity afterwards.
        Vector3 dropVel = Vector3.zero;
        if (source)
        {
            dropVel = GetDropVelocity(source.Velocity);
        }
        Rigidbody.velocity = dropVel;
    }

    private void GeneratePickupModel()
    {
        if (PickupData.Type == PickupTypes.Weapon)
        {
            WeaponData wd = PickupData as WeaponData;

            BarrelData bd = wd.barrelData;
            // Every pickup shares one static bounds instance, so it is reset on each call before
            // mesh bounds are encapsulated.
            boundsBuffer.center = Vector3.zero;
            boundsBuffer.size = Vector3.zero;

            if (bd.bodyMesh.mesh)
            {
                Mesh mesh = bd.bodyMesh.mesh;
                Vector3 center = mesh.bounds.center;
                Vector3 bodyPos = modelRoot.TransformPoint(Vector3.back * center.z);
                Model body = Model.Create(bd.bodyMesh, bodyPos, modelRoot.rotation, modelRoot, gameObject.layer);
                body.transform.localScale = Vector3.one;
                models.Add(body);
                boundsBuffer.Encapsulate(mesh.bounds);

                if (bd.muzzleMesh.mesh)
                {
                    Mesh muzzleMesh = bd.muzzleMesh.mesh;
                    float muzzleLength = muzzleMesh.bounds.extents.z;
                    // The muzzle sits at the barrel rest position, set back by its half-length,
                    // and the body is shifted back by the same half-length.
                    Vector3 muzzlePos = modelRoot.TransformDirection(bd.restPos + Vector3.back * muzzleLength) + bodyPos;

                    body.transform.position -= body.transform.forward * muzzleLength;

                    Model muzzleModel = Model.Create(bd.muzzleMesh, muzzlePos, modelRoot.rotation, modelRoot, gameObject.layer);
                    muzzleModel.transform.localScale = Vector3.one;
                    models.Add(muzzleModel);
                    boundsBuffer.Encapsulate(muzzleMesh.bounds);
                }
            }

            // A uniform scale fits the weapon within half-sizes of 0.4 across and 0.5 along, and
            // the smaller factor wins so neither axis overflows. For example, extents of 1 on x
            // and 2 on z give 0.4 and 0.25, so 0.25 is used.
            float widthScale = 0.4f / boundsBuffer.extents.x;
            float lengthScale = 0.5f / boundsBuffer.extents.z;

            float scaleFactor = widthScale < lengthScale ? widthScale : lengthScale;
            foreach (Model m in models)
            {
                // Positions are scaled along with sizes so the parts keep their relative
                // placement.
                m.transform.localPosition *= scaleFactor;
                m.transform.localScale *= scaleFactor;
            }
        }
    }
    #endregion


    //-------------------------------------------------
    #region Public - General Methods.
    public void SetColor(Color color)
    {
        foreach (Model m in models)
        {
            m.SetPickupColor(color);
            // Emission is four times the colour, so the tint glows brighter than the base colour.
            m.SetEmission(color * 4f);
        }
    }
    #endregion


    //-------------------------------------------------
    #region Update.
    private void Update()
    {
        if (GameManager.IsPaused) { return; }

        // The countdown runs only for positive lifetimes. The despawn effect starts once, on the
        // frame the remaining time crosses 2 seconds.
        if (lifetime > 0f)
        {
            float oldLifetime = lifetime;
            lifetime -= Time.deltaTime;

            if (oldLifetime > 2f && lifetime <= 2f)
            {
                despawnFX = FXSpawn.Create(transform.position, modelRoot, 0.35f, 2f, Colors.PickupConsumeable.Color);
            }

            // Returning after Despawn keeps Rotate and Bob from running on a pickup that has gone
            // back to the pool.
            if (lifetime <= 0f)
            {
                Despawn();
                return;
            }
        }

        if (PickupLock > 0f) { PickupLock -= Time.deltaTime; }
        
        Rotate();
        Bob();
    }
    #endregion


    //-------------------------------------------------
    #region FixedUpdate.
    private void FixedUpdate()
    {
        // Terrain under the pickup can scale the deceleration; with no modifier, the base 4 units
        // per second per second applies.
        TerrainModifier.Update(transform.position, ref terrainModifier);

        // Speed is capped at 16, then pulled toward zero by decell × step. For example, speed 10
        // with a 0.02 s fixed step becomes 9.92. Inside FixedUpdate, Unity's Time.deltaTime
        // returns the fixed step.
        Vector3 velocity = Vector3.ClampMagnitude(Rigidbody.velocity, PickupData.maxVelocity);
        float decell = terrainModifier == null ? PickupData.decell : PickupData.decell * terrainModifier.decellMod;
        velocity = Vector3.MoveTowards(velocity, Vector3.zero, decell * Time.deltaTime);
        Rigidbody.velocity = velocity;
    }
    #endregion


    //-------------------------------------------------
    #region Wake.
    public override void Wake()
    {
        base.Wake();

        // Particles are re-added on wake because Sleep removed them.
        AddParticles();
    }
    #endregion


    //-------------------------------------------------
    #region Sleep.
    public override void Sleep()
    {
        base.Sleep();

        RemoveParticles();
    }
    #endregion


    //-------------------------------------------------
    #region Despawn.
    protected override void OnDespawned()
    {
        base.OnDespawned();

        // These resets mean a reused pickup starts with no leftover velocity, terrain state,
        // trigger, effects, models or lock.
        Rigidbody.velocity = Vector3.zero;
        terrainModifier = null;

        Trigger.Reset();

        RemoveParticles();

        if (despawnFX)
        {
            despawnFX.Despawn();
            despawnFX = null;
        }

        if (glow)
        {
            glow.Despawn();
            glow = null;
        }

        foreach (Model m in models)
        {
            m.Despawn();
        }
        // Clearing the list matters because Init appends to it.
        models.Clear();

        modelRoot.localScale = Vector3.one;

        PickupLock = 0;
    }

    private void AddParticles()
    {
        Color lightColor = Colors.PickupConsumeable.Color;
        particles.Add(ParticleFX.CreatePickupGlow(8f, lightColor, modelRoot));
    }

    private void RemoveParticles()
    {
        foreach (ParticleFX particle in particles)
        {
            particle.Despawn();
        }
        particles.Clear();
    }
    #endregion


    //-------------------------------------------------
    #region Private - Update Methods.
    private void Rotate()
    {
        // Spin speed grows with movement; at speed 5 the rate doubles.
        float rotation = rotationSpeed * Time.deltaTime * (1 + Rigidbody.velocity.magnitude / 5f);
        Quaternion rot = Quaternion.Euler(Vector3.up * rotation);
        modelRoot.rotation = modelRoot.rotation * rot;
    }

    private void Bob()
    {
        // The amplitude is 1/6 unit, and adding ID offsets the phase so pickups bob out of step.
        float wave = Mathf.Sin((ID + Time.time) * bobFreq) / 6f;
        modelRoot.localPosition = new Vector3(0, wave, 0);
    }
    #endregion


    //-------------------------------------------------
    #region Public - Knockback Method.
    public void ForcefieldKnockback(Vector3 point, Vector3 normal, Vector3 velocity)
    {
        // Pushes the pickup out along the normal as an instant velocity change of 3.3 × 4 = 13.2
        // plus its current speed. For example, a pickup moving at 5 gains 18.2 along the normal.
        Rigidbody.AddForce(normal * PickupData.dropSpeed * PickupData.decell + normal * Rigidbody.velocity.magnitude, ForceMode.VelocityChange);

        MasterAudio.PlaySound3DAtVector3AndForget("Barrier Impact", point, 0.5f);
        FXFlash.Create(point, normal, null, 2f, Colors.PickupConsumeable.Color);
    }
    #endregion


    //-------------------------------------------------
    #region Static - Helper Methods.
    public static Vector3 GetDropVelocity(Vector3 sourceVelocity)
    {
        // The pickup inherits 0.264 of the source's velocity (3.3 × 4 / 50) plus a random push; a
        // ship moving at 10 contributes 2.64.
        return sourceVelocity * PickupData.dropSpeed * PickupData.decell / 50f + RandomDropVelocity;
    }

    /// <summary>
    /// The direction comes from RndHelper.OnUnitCircle, scaled by 3.3 times a random factor between
    /// 1 and 3.
    /// </summary>
    public static Vector3 RandomDropVelocity { get { return RndHelper.OnUnitCircle * PickupData.dropSpeed * Random.Range(1f, 3f); } }
    #endregion
}
