/*
 * Runs one pooled weapon mounted on a ship. It builds barrels or a blade at the ship's hardpoints
 * and derives cost, fire rate, range and effect level from WeaponData, scaled by a WeaponModifier.
 * Fire checks the owner, the cooldown, the charge and the matter, then builds a WeaponPacket from
 * GetWeaponMod and picks unblocked barrels in rotation. It dispatches to a routine for each type
 * (projectile, beam, ray, spawn, melee, area of effect), spends matter, sets the cooldown and
 * records the shots in LastWeaponFire. Charged weapons build Charge through ChargeUp each frame,
 * and LateUpdate fires them on the first frame without charging. Static helpers choose homing
 * targets, apply radius damage and force, and compute bounce and spread; they share the physics
 * collider buffer and a static target list.
 */
using System.Collections.Generic;
using UnityEngine;

using DarkTonic.MasterAudio;

public partial class Weapon : Entity 
{
    /// <summary>
    /// Set only in Init, which is reached through Create. Most members below dereference it, so
    /// they hold only after Create has run.
    /// </summary>
    public WeaponData WeaponData { get; private set; }
    public Ship Owner { get; private set; }
    public Color Color { get; private set; }
    /// <summary>
    /// Entity ID from GetHomingTarget, or -1 when nothing qualifies. It is refreshed each frame
    /// only for player-owned weapons whose data has homingData.
    /// </summary>
    public int HomingTarget { get; private set; }
    /// <summary>
    /// True only on frames where Update's search returned a different ID from the previous frame.
    /// </summary>
    public bool HomingTargetChangedThisFrame { get; private set; }
    /// <summary>
    /// When true, FireProjectile passes the barrel's height as the orbit value. OnDespawned resets
    /// it to false.
    /// </summary>
    public bool IsOrbitorWeapon { get; set; }
    /// <summary>
    /// Set by ChargeUp and cleared by LateUpdate. LateUpdate uses it to tell whether charging
    /// continued during the current frame.
    /// </summary>
    public bool ChargedThisFrame { get; private set; }
    public WeaponFire LastWeaponFire { get { return _lastWeaponFire; } }

    /// <summary>
    /// Primary and Secondary weapons both read and write the owner's single Matter pool, so they
    /// draw from the same supply. Other classes report 0 and ignore writes.
    /// </summary>
    public float Ammo 
    {
        get
        {
            switch (WeaponData.weaponClass)
            {
                case WeaponClass.Primary:
                    return Owner.Matter;
                case WeaponClass.Secondary:
                    return Owner.Matter;                    
                default:
                    return 0;
            }
        }

        private set
        {
            switch (WeaponData.weaponClass)
            {
                case WeaponClass.Primary:
                    Owner.Matter = value;
                    break;

                case WeaponClass.Secondary:
                    Owner.Matter = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Number of whole shots the current matter pays for. Example: Matter 25 and MatterCost 4 give
    /// floor(6.25) = 6.
    /// </summary>
    public int Shots
    {
        get { return Mathf.FloorToInt(Ammo / MatterCost); }
    }

    public float AmmoMax
    {        
        get
        {
            switch (WeaponData.weaponClass)
            {
                case WeaponClass.Primary:
                    return Owner.MaxMatter;
                
                case WeaponClass.Secondary:
                    return Owner.MaxMatter;
                
                default:
                    return 0;
            }
        }
    }

    public float AmmoPercent
    {
        get { return Ammo / AmmoMax; }
    }

    /// <summary>
    /// Uses the cached weaponModifier, so the value reflects the modifier from the last
    /// GetWeaponPacket or ChargeUp call. Example: ammoCost 4 with matterCost +0.25 gives 5. A
    /// weapon with no ammoCost asset costs 0.
    /// </summary>
    public float MatterCost
    {
        get
        {
            if (WeaponData.ammoCost)
            {
                float modified = WeaponData.ammoCost.value * (1f + weaponModifier.matterCost);
                return modified;
            }
            else return 0;
        }
    }

    public bool HasMinimumAmmo
    {
        get { return Ammo >= MatterCost; }
    }

    /// <summary>
    /// Shots per second, and elsewhere the divisor for cooldowns (1 / Firerate). Melee is fixed at
    /// 20. AI owners use aiFirerate when it is assigned, everyone else uses firerate, and the
    /// result is 0 when neither applies.
    /// </summary>
    public float Firerate
    {
        get
        {
            if (WeaponData.weaponType == WeaponTypes.Melee)
                return 20f;
            else if (Owner.AI && WeaponData.aiFirerate) return WeaponData.aiFirerate.value * (1f + weaponModifier.firerate);
            else if (WeaponData.firerate) return WeaponData.firerate.value * (1f + weaponModifier.firerate);
            else return 0;
        }
    }

    /// <summary>
    /// A fraction of one fire interval. Example: Firerate 2 and uptime 0.64 give 0.5 * 0.64 = 0.32
    /// seconds.
    /// </summary>
    public float BeamDuration
    {
        get { return (1f / Firerate) * BeamUptime; }
    }

    /// <summary>
    /// Power counts only up to the weapon's level. Example: Power 2 and level 3 give 0.4 + 2 * 0.12
    /// = 0.64.
    /// </summary>
    public float BeamUptime
    {
        get { return 0.4f + Mathf.Min(Power, WeaponData.level) * 0.12f; }
    }

    /// <summary>
    /// Example: base 30 with range +0.1 gives 33, and randomizeRange then makes it 33 * 1.33 =
    /// 43.89.
    /// </summary>
    public float Range
    {
        get { 
            if (WeaponData.range) 
            {
                float val = WeaponData.range.value * (1f + weaponModifier.range);

                if (WeaponData.weaponFlags.randomizeRange)
                    val *= 1.33f;

                return val;
            }
            else return 0;
        }
    }

    /// <summary>
    /// Every write is clamped to 0..1, so ChargeUp and ResetCharge cannot push it out of range.
    /// </summary>
    public float Charge { get { return _charge; } 
        private set { _charge = Mathf.Clamp(value, 0f, 1f); } 
    }

    /// <summary>
    /// Builds a fresh modifier through GetWeaponMod instead of using the cached field, so it can be
    /// read before any shot. Values of 1 or more round to whole numbers (2.6 shows 3); smaller
    /// values round to one decimal (0.46 shows 0.5).
    /// </summary>
    public float MatterCostDisplayed
    {
        get
        {
            WeaponModifier mod = GetWeaponMod();
            float modified = WeaponData.ammoCost.value * (1f + mod.matterCost);

            if (modified >= 1f)
                modified = Mathf.RoundToInt(modified);
            else
                modified = Mathf.RoundToInt(modified * 10f) / 10f;

            return modified;
        }
    }

    /// <summary>
    /// Checks run in this order: owner state, then cooldown, then the 0.1 charge threshold for
    /// charged weapons, then ammo. Ammo is checked only for player ships. Each read that fails the
    /// player ammo check plays "No Ammo", so reading this property has a side effect.
    /// </summary>
    public bool CanFire
    {
        get
        {
            if (Owner.CanFire == false)
                return false;

            if (cooldownTimer > 0)
                return false;

            if (WeaponData.weaponFlags.charged && Charge < 0.1f)
                return false;

            if (Owner.ShipClass == ShipClasses.Player && HasMinimumAmmo == false)
            {
                MasterAudio.PlaySoundAndForget("No Ammo");
                return false;
            }            

            return true;
        }
    }

    public bool IsCoolingDown { get { return cooldownTimer > 0; } }

    /// <summary>
    /// &amp;&amp; binds tighter than ||. The weapon counts as splash when it has a positive radius,
    /// or any area-of-effect data, or any gravity-well data.
    /// </summary>
    public bool IsSplashWeapon
    {
        get { return WeaponData.radius && WeaponData.radius.value > 0 || WeaponData.areaOfEffectData || WeaponData.gravityWellData; }
    }

    /// <summary>
    /// For player ships, primaries follow the ship's Power and secondaries are fixed at 2. Every
    /// non-player weapon follows the ship's Power.
    /// </summary>
    public int Power
    {
        get 
        {
            if (Owner.ShipClass == ShipClasses.Player)
            {
                return WeaponData.weaponClass == WeaponClass.Primary ? Owner.Power : 2;
            }
            else
            {
                return Owner.Power;
            }
        }
    }

    /// <summary>
    /// Power divided by 2, so Power 2 maps to 1.0 and Power 1 to 0.5.
    /// </summary>
    public float PowerPercent 
    { 
        get { return MathHelper.FDiv(Power, 2f); }
    }

    /// <summary>
    /// Both terms can apply: a charged primary adds the power term and the charge term. Example:
    /// PowerPercent 0.5 with no charge gives 0.5 * 7.5 = 3.75.
    /// </summary>
    public float FXLevel
    {
        get
        {
            float fxLevel = 0f;
            float max = 7.5f;
            if (WeaponData.weaponClass == WeaponClass.Primary)
            {
                fxLevel += PowerPercent * max;
            }
                
            if (WeaponData.weaponFlags.charged)
            {
                fxLevel += WeaponData.GetChargeFXScale(Charge) * max;
            }

            return fxLevel;
        }
    }

    protected override PoolHelper.Types Pool
    {
        get { return PoolHelper.Types.Weapon; }
    }

    /// <summary>
    /// Raycasts from the ship's centre toward the barrel's fire position flattened to y = 0,
    /// against the given layer mask. It returns true when a hit lies in between, meaning the shot
    /// would start behind an obstacle.
    /// </summary>
    private bool IsBarrelBlocked(Barrel b)
    {
        Vector3 origin = Owner.transform.position;
        Vector3 fireEnd = b.FirePos;
        fireEnd.Set(fireEnd.x, 0, fireEnd.z);
        float distance = Vector3.Distance(origin, fireEnd);
        return Physics.Raycast(origin, fireEnd - origin, distance, 65822);
    }

    /// <summary>
    /// Init replaces this with a new copy for projectile, beam and ray weapons, so tinting one
    /// weapon does not change the shared source material.
    /// </summary>
    [SerializeField]
    private Material fxMaterial;

    /// <summary>
    /// One barrel per hardpoint, in hardpoint order. barrelIndex cycles through this list.
    /// </summary>
    private List<Barrel> barrels = new List<Barrel>(16);
    /// <summary>
    /// Scratch list of the barrels firing on the current Fire call. It is cleared at the start of
    /// each barrel-based shot.
    /// </summary>
    private List<Barrel> barrelBuffer = new List<Barrel>(16);

    /// <summary>
    /// IDs of this weapon's mines, spawned ships or converted ships, oldest first. The Register
    /// methods keep it capped by evicting index 0.
    /// </summary>
    private List<int> childBuffer = new List<int>(16);

    private WeaponFire _lastWeaponFire = new WeaponFire();
    private WeaponModifier weaponModifier;
    private Blade blade;
    private int barrelIndex;

    private AudioSource chargeSound;

    private float _charge;
    private float cooldownTimer;

    /// <summary>
    /// Takes an instance from the prefab's pool, then runs Init on it. Init is private and is
    /// reached only through here.
    /// </summary>
    public static Weapon Create(WeaponData wd, Ship owner, Transform attachedTo = null)
    {
        Weapon pb = Singleton<SharedAssets>.Instance.fx.weapon;
        Weapon newSpawn = PoolHelper.Get(pb.Pool).Spawn(pb.transform).GetComponent<Weapon>();        
        newSpawn.Init(wd, owner, attachedTo);
        return newSpawn;
    }

    /// <summary>
    /// The charge AudioSource is added once per instance. On pooled reuse Init only swaps its clip.
    /// </summary>
    private void Awake()
    {
        InitChargeSound();
    }

    /// <summary>
    /// With attachedTo, the weapon is parented there and gets a single barrel at that transform, or
    /// a blade. Otherwise it is parented to the owner ship and gets one barrel per point in a
    /// hardpoint set. In both cases blades use the first point of hardpoint set 0 as their
    /// position.
    /// </summary>
    private void Init(WeaponData wd, Ship owner, Transform attachedTo)    
    {        
        WeaponData = wd;

        name = wd.name;

        Owner = owner;

        chargeSound.clip = wd.chargeSound;

        if (attachedTo)
        {
            transform.SetParent(attachedTo, false);
            transform.position = attachedTo.position;

            if (wd.weaponType == WeaponTypes.Melee)
            {
                if (wd.bladeData)
                {

                    Vector3 pos = owner.ModelRoot.TransformPoint(owner.ShipData.modelData.hardpoints[0].points[0].transform.position);

                    blade = Blade.Create(attachedTo, pos, wd.bladeData, owner.ShipData.modelData.bladeScale);
                }
            }
            else
            {
                if (wd.barrelData)
                {
                    Barrel barrel = Barrel.Create(attachedTo.position, attachedTo.rotation, attachedTo, this, owner.ShipData.modelData.barrelScale);
                    barrels.Add(barrel);
                }
            }
        }
        else
        {
            transform.SetParent(owner.transform, false);
            transform.position = owner.transform.position;

            if (wd.weaponType == WeaponTypes.Melee)
            {
                if (wd.bladeData)
                {
                    Vector3 pos = owner.ModelRoot.TransformPoint(owner.ShipData.modelData.hardpoints[0].points[0].transform.position);

                    blade = Blade.Create(owner.ModelRoot, pos, wd.bladeData, owner.ShipData.modelData.bladeScale);
                }
            }
            else
            {
                if (wd.barrelData)
                {
                    // Figure out which hardpoint set we're using
                    int hardpointIndex = 0;
                    // Sync-fire primaries use the Syncfire set and other primaries the Primary
                    // set. Secondaries use the Secondary set, and any other class stays on set 0.
                    if (wd.weaponClass == WeaponClass.Primary)
                    {
                        // Use syncFire points if we don't need alternating barrels (usually human single barrel fire)
                        hardpointIndex = wd.weaponFlags.syncFire == true ? (int)ShipHardpoints.Syncfire : (int)ShipHardpoints.Primary;
                    }
                    else if (wd.weaponClass == WeaponClass.Secondary)
                    {
                        hardpointIndex = (int)ShipHardpoints.Secondary;
                    }

                    // Each barrel is parented to ModelRoot, and its rotation combines the root's
                    // rotation with the hardpoint's.
                    foreach (Transform hardpoint in owner.ShipData.modelData.hardpoints[hardpointIndex].points)
                    {
                        Vector3 position = owner.ModelRoot.TransformPoint(hardpoint.position);
                        Quaternion rotation = owner.ModelRoot.rotation * hardpoint.rotation;

                        Barrel barrel = Barrel.Create(position, rotation, owner.ModelRoot, this, owner.ShipData.modelData.barrelScale);
                        barrels.Add(barrel);
                    }
                }
            }
        }

        // Melee, Spawn and AreaOfEffect weapons keep the serialized fxMaterial. Only these three
        // types get a private copy.
        switch (wd.weaponType)
        {
            case WeaponTypes.Projectile:
                fxMaterial = new Material(WeaponData.projectileData.model.material);
                break;

            case WeaponTypes.Beam:
                fxMaterial = new Material(WeaponData.beamData.material);
                break;

            case WeaponTypes.Ray:
                fxMaterial = new Material(WeaponData.rayData.material);
                break;
        }

        UpdateMaterialColor();
    }

    /// <summary>
    /// Chooses the friendly colour when the owner is on the player team, otherwise the enemy
    /// colour. Fire calls this on every shot, so a team change shows on the next shot.
    /// </summary>
    private void UpdateMaterialColor()
    {
        if (Owner.Team == Composer.PlayerTeam)
            Color = WeaponData.friendlyColor.Color;
        else
            Color = WeaponData.enemyColor.Color;

        switch (WeaponData.weaponType)
        {
            case WeaponTypes.Projectile:
                fxMaterial.SetColor(ShaderHelper.TintColorID, Color);
                break;

            case WeaponTypes.Beam:
                fxMaterial.SetColor(ShaderHelper.TintColorID, Color);
                break;

            case WeaponTypes.Ray:
                fxMaterial.SetColor(ShaderHelper.TintColorID, Color);
                break;
        }
    }

    /// <summary>
    /// The cooldown may go slightly negative; CanFire treats anything not above 0 as ready. The
    /// homing search runs from the weapon's own pose, with minDot 0 and on-screen targets only.
    /// </summary>
    private void Update()
    {
        if (cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
        }

        if (WeaponData.homingData)
        {
            if (Owner.ShipClass == ShipClasses.Player)
            {                
                int prevHoming = HomingTarget;
                HomingTarget = GetHomingTarget(transform.position, transform.forward, Owner.Team, 0f, true);
                HomingTargetChangedThisFrame = HomingTarget != prevHoming;
            }
        }
    }

    /// <summary>
    /// Release logic for charged weapons. If ChargeUp ran earlier this frame, the flag is cleared
    /// and charging continues. Otherwise a charge of at least 0.1 is fired. A failed Fire (for
    /// example during cooldown) keeps the charge, so the next LateUpdate tries again.
    /// </summary>
    private void LateUpdate()
    {
        if (WeaponData.weaponFlags.charged)
        {
            if (ChargedThisFrame)
            {
                ChargedThisFrame = false;
            }
            else
            {
                if (Charge >= 0.1f)
                {
                    Fire(false);
                }
            }

            UpdateChargeSound();
        }
    }

    /// <summary>
    /// Drains twice the per-shot cost per second, paid only by players, though the affordability
    /// check applies to every owner. Charge rises by Firerate per second, so Firerate 2 reaches
    /// full charge in 0.5 seconds. When matter runs short, "No Ammo" plays and ChargedThisFrame
    /// stays false, so LateUpdate fires any charge of 0.1 or more.
    /// </summary>
    public void ChargeUp()
    {
        weaponModifier = GetWeaponMod();
        float cost = MatterCost * 2f * Time.deltaTime;
        
        if (Ammo >= cost)
        {
            if (Owner.ShipClass == ShipClasses.Player)
            {
                Ammo -= cost;
            }

            Charge = Mathf.MoveTowards(Charge, 1f, Firerate * Time.deltaTime);
            ChargedThisFrame = true;

            foreach (var b in barrels)
            {
                b.Recoil(Firerate * 5f * (1f + Charge) * Time.deltaTime);
            }
        }
        else
        {
            MasterAudio.PlaySoundAndForget("No Ammo");
        }
    }

    /// <summary>
    /// Called after every successful barrel-based shot and on despawn. It also stops the looping
    /// charge sound.
    /// </summary>
    private void ResetCharge()
    {
        Charge = 0;
        ChargedThisFrame = false;
        ResetChargeSound();
    }

    /// <summary>
    /// A 3D looping source with linear rolloff between 20 and 40 units. Its clip is set per weapon
    /// in Init.
    /// </summary>
    private void InitChargeSound()
    {
        chargeSound = gameObject.AddComponent<AudioSource>();
        chargeSound.volume = .1f;
        chargeSound.minDistance = 20;
        chargeSound.maxDistance = 40;
        chargeSound.spatialBlend = 1.0f;
        chargeSound.loop = true;
        chargeSound.playOnAwake = false;
        chargeSound.rolloffMode = AudioRolloffMode.Linear;
    }

    /// <summary>
    /// Plays only above a charge of 0.1, with pitch rising from 0.2 to 1.0 as charge grows.
    /// Example: Charge 0.5 gives pitch 0.6.
    /// </summary>
    private void UpdateChargeSound()
    {
        if (Charge > .1f)
        {
            if (!chargeSound.isPlaying)
            {
                chargeSound.Play();
            }

            chargeSound.pitch = .2f + (Charge * .8f);
        }
        else
        {
            if (chargeSound.isPlaying)
            {
                chargeSound.Stop();
            }
        }
    }

    /// <summary>
    /// Both weapon classes share the owner's Matter, so this refills the ship's whole pool.
    /// </summary>
    public void RestoreAmmo()
    {
        Ammo = AmmoMax;
    }

    private void ResetChargeSound()
    {
        chargeSound.Stop();
    }

    public void ResetCooldown()
    {
        cooldownTimer = 0;
    }

    /// <summary>
    /// Starts from a new modifier and adds the owner's general modifier. It then adds the damage
    /// bonus for this tech type, the beam bonus for beams, and the bonus for this class, and
    /// finally adds the power-based modifier from WeaponData. Tech types not listed get no tech
    /// bonus.
    /// </summary>
    public WeaponModifier GetWeaponMod()
    {
        WeaponModifier mod = new WeaponModifier();

        mod.Add(Owner.WeaponModifier);

        var tt = WeaponData.techType;
        switch (tt)
        {
            case TechTypes.Energy:
                mod.damage += Owner.TechModifier.energyDamage;
                break;

            case TechTypes.Kinetic:
                mod.damage += Owner.TechModifier.kineticDamage;
                break;

            case TechTypes.Exotic:
                mod.damage += Owner.TechModifier.exoticDamage;
                break;

            case TechTypes.Munition:
                mod.damage += Owner.TechModifier.munitionDamage;
                break;

            case TechTypes.Explosive:
                mod.damage += Owner.TechModifier.explosiveDamage;
                break;

            case TechTypes.Antimatter:
                mod.damage += Owner.TechModifier.antimatterDamage;
                break;

            case TechTypes.Biotech:
                mod.damage += Owner.TechModifier.biotechDamage;
                break;
        }

        if (WeaponData.weaponType == WeaponTypes.Beam)
        {
            mod.damage += Owner.WeaponModifier.beamDamage;
        }

        switch (WeaponData.weaponClass)
        {
            case WeaponClass.Primary:
                mod.primaryDamage += Owner.WeaponModifier.primaryDamage;
                break;

            case WeaponClass.Secondary:
                mod.secondaryDamage += Owner.WeaponModifier.secondaryDamage;
                break;
        }

        WeaponModifier weaponPowerMod = WeaponData.GetPowerModifier(Power);

        mod.Add(weaponPowerMod);

        return mod;
    }

    /// <summary>
    /// Refreshes the cached weaponModifier, so MatterCost, Firerate and Range read during the rest
    /// of the shot use it.
    /// </summary>
    private WeaponPacket GetWeaponPacket(bool bypassFriendlyFire = false)
    {
        weaponModifier = GetWeaponMod();

        WeaponPacket wp = new WeaponPacket();

        wp.Update(WeaponData, Owner.ShipData, Owner.ShipClass, weaponModifier, Owner.ID, ID, Owner.Team, (Owner.AI != null), Color, Charge, bypassFriendlyFire);

        return wp;
    }

    /// <summary>
    /// Returns true when something fired. Melee and area-of-effect shots skip barrels, matter cost,
    /// firing sound and charge reset, and only set the cooldown. Barrel-based shots return false
    /// when every chosen barrel is blocked; barrelIndex has still advanced.
    /// </summary>
    public bool Fire(bool bypassFriendlyFire = false)
    {
        // CanFire runs before GetWeaponPacket, so its ammo check uses the modifier cached by the
        // previous shot or ChargeUp.
        if (!CanFire)
            return false;

        // Cleared only once CanFire passes, so after a refused call it still describes the
        // previous shot.
        LastWeaponFire.Clear();

        WeaponPacket wp = GetWeaponPacket(bypassFriendlyFire);

        UpdateMaterialColor();

        if (WeaponData.weaponType == WeaponTypes.Melee)
        {
            FireMelee(wp);
            cooldownTimer = 1f / Firerate;
            return true;
        }
        else if (WeaponData.weaponType == WeaponTypes.AreaOfEffect)
        {
            FireAreaOfEffect(wp);
            cooldownTimer = 1f / Firerate;
            return true;
        }        
        else
        {
            barrelBuffer.Clear();

            // Visits each barrel once, starting at barrelIndex, and keeps the unblocked ones. When
            // UseSyncFire(Power) is false, it stops after the first unblocked barrel. Example: 4
            // barrels at index 2 with barrel 2 blocked collects barrel 3, breaks, and leaves the
            // index at 0.
            if (WeaponData.weaponFlags.syncFire)              
            {
                for (int i = 0; i < barrels.Count; i++)
                {
                    if (!IsBarrelBlocked(barrels[barrelIndex]))
                    {
                        barrelBuffer.Add(barrels[barrelIndex]);
                    }

                    CycleBarrel();

                    // break the sync if we say so
                    if (barrelBuffer.Count > 0 && !WeaponData.UseSyncFire(Power))
                        break;
                }
            }
            else
            {
                // Only the current barrel is tried. If it is blocked, nothing fires, but the index
                // still advances so the next call tries the next barrel.
                if (!IsBarrelBlocked(barrels[barrelIndex]))
                {
                    barrelBuffer.Add(barrels[barrelIndex]);
                }

                CycleBarrel();
            }

            if (barrelBuffer.Count > 0)
            {
                foreach (var barrel in barrelBuffer)
                {
                    switch (WeaponData.weaponType)
                    {
                        case WeaponTypes.Projectile:
                            FireProjectile(barrel, wp);
                            break;

                        case WeaponTypes.Beam:
                            FireBeam(barrel, wp);
                            break;

                        case WeaponTypes.Ray:
                            FireRay(barrel, wp);
                            break;

                        // FireSpawn picks its own barrel and ignores the buffered one, so it runs
                        // once per entry in barrelBuffer.
                        case WeaponTypes.Spawn:
                            FireSpawn();
                            break;
                    }
                }

                // Players pay one MatterCost per Fire, however many barrels or projectiles went
                // out.
                if (Owner.ShipClass == ShipClasses.Player)
                {
                    Ammo -= MatterCost;
                }

                // Charged weapons get no cooldown here; their rate is limited by charging. AI
                // owners have the cooldown varied through RndHelper.Mod.
                if (!WeaponData.weaponFlags.charged)
                {
                    cooldownTimer = 1f / Firerate;
                    if (Owner.AI) cooldownTimer *= RndHelper.Mod(.5f);
                }

                FiringSound();

                if (Owner.ShipClass == ShipClasses.Player && WeaponData.screenShake)
                {
                    // Shake time is one fire interval, capped at 0.5 seconds. Example: Firerate 4
                    // gives 0.25 seconds. Intensity grows by the charge damage bonus.
                    float time = Mathf.Min(0.5f, 1f / Firerate);
                    float intensity = WeaponData.screenShake.value * (1f + WeaponData.GetChargeDamage(Charge));
                    ScreenShakeParams ssp = new ScreenShakeParams(30f, time, intensity); 
                    ScreenShaker.DoShake(Owner.transform.position, ssp);
                }

                // Runs for non-charged weapons too, where Charge is already 0. It also stops any
                // charge sound.
                ResetCharge();

                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Wraps to 0 after the last barrel. Example: with 3 barrels the sequence is 0, 1, 2, 0.
    /// </summary>
    private void CycleBarrel()
    {
        barrelIndex ++;
        if (barrelIndex > barrels.Count - 1) barrelIndex = 0;
    }    
    
    /// <summary>
    /// Counts of 0 or 1 ignore the modifier. Larger counts are scaled and rounded. Example: base 3
    /// with projectileCount +0.4 gives RoundToInt(4.2) = 4.
    /// </summary>
    private void FireProjectile(Barrel b, WeaponPacket wp)
    {
        int count = 0;
        if (WeaponData.projectileCount <= 1)
        {
            count = WeaponData.projectileCount;
        }
        else
        {
            count = Mathf.RoundToInt(WeaponData.projectileCount * (1f + weaponModifier.projectileCount));
        }

        for (int i = 0; i < count; i++)
        {
            b.Recoil(Firerate);
            b.DoMuzzleFX(WeaponData.weaponClass, WeaponData.techType, Color);

            // fireFromCenter starts shots at the ship's centre; otherwise they start at the
            // barrel's fire position on the y = 0 plane.
            Vector3 pos = Vector3.zero;

            if (WeaponData.weaponFlags.fireFromCenter)
                pos = Owner.transform.position;
            else
                pos = new Vector3(b.FirePos.x, 0f, b.FirePos.z);

            // Aims along the barrel's forward direction flattened to the horizontal plane.
            Quaternion dir = Quaternion.LookRotation(Vector3.ProjectOnPlane(b.transform.forward, Vector3.up).normalized);

            if (WeaponData.spreadData)
            {
                // Spread and fire delay use the unmodified projectileCount, even when the loop
                // count was scaled by the modifier.
                dir *= GetSpreadRotation(WeaponData.spreadData, i, WeaponData.projectileCount);
            }

            // Orbitor weapons pass the barrel's current height to the projectile; all other
            // weapons pass 0.
            float orbitVal = IsOrbitorWeapon ? b.transform.position.y : 0f;

            float fireDelay = 1f / WeaponData.projectileCount;

            Projectile p = Projectile.Create(pos, dir, WeaponData, wp, fxMaterial, FXLevel, orbitVal, fireDelay);
            
            // Each mine goes into childBuffer, which detonates the oldest once the cap is passed.
            if (WeaponData.projectileData.type == ProjectileTypes.Mine)
            {
                RegisterMine(p.ID);
            }

            // Modify dodge time by firerate, at least for primary stuff
            float dodgeTime = WeaponData.weaponClass != WeaponClass.Secondary ? Firerate * 4 : wp.Radius;

            // Adds one entry per projectile. Secondaries use the packet radius as the dodge time.
            LastWeaponFire.Add(p.transform.forward, p.DodgeSize, dodgeTime, Range, wp.Radius, pos, WeaponData.weaponClass);
        }

        if (WeaponData.recoilForce)
        {
            // The push is divided by Firerate, so fast weapons push less per shot. Example: force
            // 10 at Firerate 5 gives 2.
            Owner.AddRecoilForce(WeaponData.recoilForce.value / Firerate);
        }

        EjectBulletCasing(b);
    }
    
    /// <summary>
    /// Used by the death burst. It gives no muzzle effect, spread, dodge record or casing, and uses
    /// orbit 0 and fire delay 1.
    /// </summary>
    private void FireProjectile(Vector3 pos, Quaternion rot, WeaponPacket wp)
    {
        Projectile p = Projectile.Create(pos, rot, WeaponData, wp, fxMaterial, FXLevel, 0, 1);
    }

    /// <summary>
    /// Skips CanFire, cooldown and matter, and the packet bypasses friendly fire. The count is a
    /// float, so a fractional value adds one shot. Example: Firerate 1.5 makes sizeBonus 3; a roll
    /// of 2.4 fires at i = 0, 1, 2, which is three shots. Totals range from 1 to 4, each at a
    /// random whole-degree heading.
    /// </summary>
    public void FireOnDeathBurst()
    {
        WeaponPacket wp = GetWeaponPacket(true);

        float sizeBonus = Mathf.Max(2, Firerate * 2);

        float quanity = Random.Range(1, Mathf.Min(sizeBonus, 4));

        for (int i = 0; i < quanity; i++)
        {
            Quaternion dir = Quaternion.Euler(0, Random.Range(0, 360), 0);

            Vector3 pos = Owner.transform.position;

            FireProjectile(pos, dir, wp);
        }
    }    
    
    /// <summary>
    /// Damages an arc centred on the ship's forward direction from the blade's position, then spins
    /// the blade. A blade exists only when bladeData was assigned in Init.
    /// </summary>
    private void FireMelee(WeaponPacket wp)
    {
        MeleeDamage(blade.transform.position, (Owner.transform.rotation * Vector3.forward), WeaponData.arcOfAttack, wp);
        blade.Spin();
    }

    /// <summary>
    /// A weapon with both kinds of data creates both effects at the ship's centre.
    /// </summary>
    private void FireAreaOfEffect(WeaponPacket wp)
    {
        if (WeaponData.areaOfEffectData)
        {
            AreaOfEffect.Create(WeaponData.areaOfEffectData, wp, Owner.transform.position);
        }

        if (WeaponData.gravityWellData)
        {
            GravityWell.Create(Owner.transform.position, WeaponData.gravityWellData, wp.SourceID);
        }
    }
    
    /// <summary>
    /// Creates one beam per projectileCount, aimed along the owner's forward direction rather than
    /// the barrel's. Each beam lasts BeamDuration. Dodge entries use size 0 and a fixed time of 4.
    /// No casing is ejected.
    /// </summary>
    private void FireBeam(Barrel b, WeaponPacket wp)
    {
        for (int i = 0; i < WeaponData.projectileCount; i++)
        {
            b.Recoil(Firerate);
            b.DoMuzzleFX(WeaponData.weaponClass, WeaponData.techType, Color);

            Vector3 pos = new Vector3(b.FirePos.x, 0f, b.FirePos.z);
            Vector3 dir = Owner.transform.forward;

            if (WeaponData.spreadData)
            {
                dir = GetSpreadRotation(WeaponData.spreadData, i, WeaponData.projectileCount) * dir;
            }
            
            Beam beam = Beam.Create(pos, b.FirePos, dir, b.Muzzle, WeaponData, wp, BeamDuration, FXLevel, fxMaterial, Color, i);
            
            int dodgeTime = 4;

            LastWeaponFire.Add(dir,0f, dodgeTime, Range, wp.Radius, pos, WeaponData.weaponClass);
        }

        if (WeaponData.recoilForce)
        {
            Owner.AddRecoilForce(WeaponData.recoilForce.value / Firerate);
        }
    }
    
    /// <summary>
    /// Same per-shot pattern as FireBeam, but it creates rays and ejects a casing afterwards.
    /// </summary>
    private void FireRay(Barrel b, WeaponPacket wp)
    {
        for (int i = 0; i < WeaponData.projectileCount; i++)
        {
            b.Recoil(Firerate);
            b.DoMuzzleFX(WeaponData.weaponClass, WeaponData.techType, Color);

            Vector3 pos = new Vector3(b.FirePos.x, 0f, b.FirePos.z);
            Vector3 dir = Owner.transform.forward;

            if (WeaponData.spreadData)
            {
                dir = GetSpreadRotation(WeaponData.spreadData, i, WeaponData.projectileCount) * dir;
            }

            WRay.Create(pos, dir, WeaponData, wp, FXLevel, fxMaterial, Color, i);

            int dodgeTime = 4;

            LastWeaponFire.Add(dir, 0f,dodgeTime, Range, wp.Radius, pos, WeaponData.weaponClass);
        }

        if (WeaponData.recoilForce)
        {
            Owner.AddRecoilForce(WeaponData.recoilForce.value / Firerate);
        }

        EjectBulletCasing(b);
    }
    
    /// <summary>
    /// Starting at barrelIndex, takes the first barrel whose fire position is not inside the
    /// checked layers. The spawn goes to that side of the ship at the combined collision radius;
    /// example: owner radius 2 and spawn radius 1 place it 3 units to the side. The NaN position
    /// marks "not found", and then nothing spawns.
    /// </summary>
    private void FireSpawn()
    {        
        Vector3 spawnPos = MathHelper.Vector3NaN;
        Vector3 forceDir = Vector3.zero;

        float collRadius = (Owner.CollisionRadius + WeaponData.spawnData.modelData.collisionRadius);

        for (int i = 0; i < barrels.Count; i++)
        {
            Vector3 firePos = barrels[barrelIndex].FirePos;
            bool exitFound = !Physics.CheckSphere(firePos, 0, 256);
            if (exitFound)
            {
                if (this.transform.InverseTransformPoint(firePos).x > 0) // which side of ship are we relative to firePos?
                    forceDir = Owner.transform.right;
                else
                    forceDir = -Owner.transform.right;

                spawnPos = Owner.transform.position + (forceDir * collRadius);
            }

            // The loop breaks before CycleBarrel, so barrelIndex still points at the exit barrel
            // used for the muzzle effect below.
            if (!spawnPos.IsNaN())
                break;

            CycleBarrel();
        }

        if (!spawnPos.IsNaN())
        {            
            // We don't want to change our team color, derp
            ShipColors colors = Owner.Team == Composer.EnemyTeam ? Colors.EnemyCommon : Owner.ShipColors;
                        
            Ship spawn = Ship.Create(WeaponData.spawnData, spawnPos, Owner.transform.rotation, Owner.Team, colors);
            // The spawned ship is linked to this weapon's ID. -1 is passed when the weapon has no
            // lifetime asset.
            spawn.SetSpawn(ID, WeaponData.lifetime ? WeaponData.lifetime.value : -1f);
            // Pushes the spawned ship outward along the exit side at the weapon's speed value.
            spawn.AddExternalForce(forceDir * WeaponData.speed.value, false, false);
            barrels[barrelIndex].DoMuzzleFX(WeaponData.weaponClass, WeaponData.techType, Color);
        }
    }

    /// <summary>
    /// For charged weapons, pitch falls and volume rises with charge. Example: Charge 1 gives pitch
    /// 0.75 and volume 1.25. Noise range is 6 when silenced, otherwise 30.
    /// </summary>
    private void FiringSound()
    {        
        if (!WeaponData.firingSound) return;

        float volume = 1f;
        float pitchShift = 1f;

        if (WeaponData.weaponFlags.charged)
        {       
            pitchShift = 1f - (Charge / 4f);
            volume = 0.75f + (Charge /2f);
        }

        MasterAudio.PlaySound3DFollowTransformAndForget(WeaponData.firingSound.value, Owner.transform, volume, pitchShift);
        int range = WeaponData.weaponFlags.silenced ? 6 : 30;
        Owner.MakeNoise(range);
    }    

    /// <summary>
    /// Ejects to the side the barrel sits on, judged by the sign of its local x.
    /// </summary>
    private void EjectBulletCasing(Barrel barrel)
    {
        if (!WeaponData.bulletcasingData)
            return;

        Vector3 dir = barrel.transform.localPosition.x > 0 ? Owner.transform.right : -Owner.transform.right;

        Bulletcasing.Create(barrel.transform.position, dir, WeaponData.bulletcasingData);
    }

    /// <summary>
    /// Once more than 12 mines are tracked, the oldest is remote-detonated and dropped before the
    /// new one is added. At 13 tracked, adding one evicts one, so the count holds at 13.
    /// </summary>
    private void RegisterMine(int id)
    {
        if (childBuffer.Count > 12)
        {
            Projectile p = Entity.Get(childBuffer[0]) as Projectile;

            if (p)
                p.RemoteDetonate();

            childBuffer.RemoveAt(0);
        }

        childBuffer.Add(id);
    }

    /// <summary>
    /// Drops a destroyed mine's ID so it is neither detonated later nor counted toward the cap.
    /// </summary>
    public void OnMineDestroyed(int id)
    {
        childBuffer.Remove(id);
    }    
    
    /// <summary>
    /// Spawn weapons kill their ships and convert weapons deconvert theirs; mine IDs are simply
    /// forgotten. The list is always cleared.
    /// </summary>
    private void ResetChildBuffer()
    {
        // Clear out other spawned-in stuff
        if (WeaponData.weaponType == WeaponTypes.Spawn)
        {
            foreach(int id in childBuffer)
            {
                Ship s = Entity.Get(id) as Ship;
                if (s)
                    s.KillSelf();
            }
        }
        else if (WeaponData.damageFlags.convert)
        {
            foreach(int id in childBuffer)
            {
                Ship s = Entity.Get(id) as Ship;
                if (s)
                    s.Deconvert();
            }
        }

        childBuffer.Clear();
    }

    /// <summary>
    /// Adds first, then evicts, so at most 4 converted ships stay. Example: a fifth ID makes the
    /// count 5, and the oldest is deconverted, leaving 4.
    /// </summary>
    public void RegisterConvert(int id)
    {
        childBuffer.Add(id);
        if (childBuffer.Count > 4)
        {
            Ship obj = Entity.Get(childBuffer[0]) as Ship;
            obj.Deconvert();
            childBuffer.RemoveAt(0);
        }
    }

    /// <summary>
    /// Removes the ID so a later eviction or reset does not deconvert that ship a second time.
    /// </summary>
    public void OnChildDeconverted(int id)
    {
        childBuffer.Remove(id);
    }

    /// <summary>
    /// Same cap of 4 as RegisterConvert, but the oldest spawned ship is killed instead of
    /// deconverted.
    /// </summary>
    public void RegisterSpawn(int id)
    {
        childBuffer.Add(id);
        if (childBuffer.Count > 4)
        {
            Ship obj = Entity.Get(childBuffer[0]) as Ship;
            if (obj)
                obj.KillSelf();
            childBuffer.RemoveAt(0);
        }
    }

    /// <summary>
    /// Removes the ID so a later eviction or reset does not kill that ship a second time.
    /// </summary>
    public void OnSpawnDied(int id)
    {
        childBuffer.Remove(id);
    }

    /// <summary>
    /// Returns the instance to a state Init can reuse. It stops charging, despawns barrels and
    /// blade, releases child ships, clears the cooldown and orbit flag, rewinds the barrel index
    /// and detaches from the ship.
    /// </summary>
    protected override void OnDespawned()
    {
        base.OnDespawned();

        ResetCharge();
        RemoveBarrels();
        RemoveBlade();

        ResetChildBuffer();

        ResetCooldown();

        IsOrbitorWeapon = false;

        barrelIndex = 0;
        transform.parent = null;
    }  
    
    /// <summary>
    /// Returns every barrel to its pool and clears the list, so the next Init builds a new set.
    /// </summary>
    public void RemoveBarrels()
    {
        foreach (var b in barrels)
        {
            b.Despawn();
        }

        barrels.Clear();
    }

    /// <summary>
    /// Returns the blade to its pool and clears the reference, so a later RemoveBlade call does
    /// nothing.
    /// </summary>
    public void RemoveBlade()
    {
        if (blade)
        {
            blade.Despawn();
            blade = null;
        }
    }    
    
    /// <summary>
    /// Runs in two passes within radius 50. It returns the best projectile when one qualifies and
    /// checks ships only when none does, so any valid projectile beats any ship. Candidates below
    /// minDot are skipped, and the best score from the dot product wins; distance only matters for
    /// the projectile line-of-sight check. Returns -1 when neither pass finds a target.
    /// </summary>
    public static int GetHomingTarget(Vector3 searchPos, Vector3 searchDir, short sourceTeam, float minDot, bool mustBeOnScreen = false)
    {
        searchDir.Normalize();
        int target = -1;

        float maxHomingScore = float.MinValue;

        // Search for projectile homing poitns
        int count = Physics.OverlapSphereNonAlloc(searchPos, 50, PhysicsHelper.cBuffers[(int)PhysicsHelper.cBufferTypes.Default], 8388608);
        for (int i = 0; i < count; i++)
        {
            Collider col = PhysicsHelper.cBuffers[(int)PhysicsHelper.cBufferTypes.Default][i];

            if (mustBeOnScreen)
            {
                if (!MathHelper.IsPositionInViewport(col.transform.position))
                    continue;
            }

            Projectile p = col.GetComponent<Projectile>();
            if (!IsValidHomingTarget(sourceTeam, p.ID)) 
                continue;

            Vector3 toVec = (col.transform.position - searchPos);

            float dot = Vector3.Dot(searchDir, toVec.normalized);
            if (dot < minDot)
                continue;

            float distance = toVec.magnitude;

            // Projectiles must be in clear line of sight; the ship pass below has no such raycast.
            bool isUnobstructed = !Physics.Raycast(searchPos, toVec, distance, 65822);
            
            if (!isUnobstructed)
                continue;

            float homingScore = MathHelper.Normalize(dot, minDot, 1f);

            if (homingScore > maxHomingScore)
            {
                maxHomingScore = homingScore;
                target = p.ID;
            }
        }

        if (target >= 0)
            return target;

        // Search for ship homing points        
        count = Ship.GetNearbyEnemyShips(searchPos, sourceTeam, 50, true, true);        

        for (int i = 0; i < count; i++)
        {
            Collider col = PhysicsHelper.cBuffers[(int)PhysicsHelper.cBufferTypes.Default][i];
            if (!col) continue;

            if (mustBeOnScreen)
            {
                if (!MathHelper.IsPositionInViewport(col.transform.position))
                    continue;
            }

            Ship s = col.GetComponent<Ship>();
            if (!IsValidHomingTarget(sourceTeam, s.ID)) 
                continue;

            Vector3 toVec = (col.transform.position - searchPos);
            float dot = Vector3.Dot(searchDir, toVec.normalized);
            if (dot < minDot)
                continue;

            float homingScore = MathHelper.Normalize(dot, minDot, 1f);

            if (homingScore > maxHomingScore)
            {
                maxHomingScore = homingScore;
                target = s.ID;
            }
        }

        return target;
    }
    
    /// <summary>
    /// Returns false for a missing entity. A projectile must attract homing and belong to another
    /// team. A ship must be on another team, be Alive and be flagged as a valid homing target. Any
    /// other layer counts as valid.
    /// </summary>
    public static bool IsValidHomingTarget(short sourceTeam, int homingTarget)
    {
        Entity e = Entity.Get(homingTarget);
        if (!e) 
            return false;

        // It's a projectile
        if (e.gameObject.layer == LayerHelper.projectile)
        {
            Projectile p = (e as Projectile);
            if(!p.AttractsHoming || p.Team == sourceTeam)
                return false;
        }
        else if (e.gameObject.layer == LayerHelper.ship)
        {
            Ship s = (e as Ship);
            if (s.Team == sourceTeam || s.State != Ship.StateTypes.Alive || !s.IsValidHomingTarget)
                return false;
        }

        return true;
    }

    /// <summary>
    /// No team check here. It requires a clear line of sight on the given mask, and with
    /// directional tracking the target must lie within about 78 degrees of the heading (dot 0.2).
    /// Ships must also still be flagged as valid homing targets.
    /// </summary>
    public static bool CanHomingTrackTarget(Vector3 projPosition, Vector3 projDir, int homingTarget, HomingData hp)
    {
        Entity e = Entity.Get(homingTarget);
        if (!e)
            return false;

        projDir = projDir.normalized;

        Vector3 targetToVec = (e.transform.position - projPosition);

        // See if target isn't obstructed  
        if (Physics.Raycast(projPosition, targetToVec, targetToVec.magnitude, 256))
        {
            return false;
        }

        // See if the target is directly ahead of us
        if (hp.directionalTracking)
        {
            Vector3 targetDir = targetToVec.normalized;
            float dot = Vector3.Dot(projDir, targetDir);
            if (dot < 0.2f)
            {
                return false;
            }
        }

        if (e.gameObject.layer == LayerHelper.ship)
        {
            Ship s = (e as Ship);
            if (!s.IsValidHomingTarget)
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// Falloff is ExpIn. Friendly fire applies only when the packet's class is Secondary. ignoreID
    /// excludes one entity.
    /// </summary>
    public static void SplashDamage(Vector3 origin, WeaponPacket damagePacket, float damageMod = 1f, int ignoreID = -1)
    {
        RadiusDamage(origin, Vector3.zero, 0, damagePacket, damageMod, DamageFalloffTypes.ExpIn, damagePacket.WeaponClass == WeaponClass.Secondary, ignoreID);
    }    
    
    /// <summary>
    /// Returns early without damaging anything when the packet radius is 0 or less. Each collider
    /// passes, in order, the level-layer check, the hittable check, the team check (unless friendly
    /// fire is on), the ignored ID, the once-per-transform check and the arc check. GetRadiusImpact
    /// then decides the hit. The arc is a full width, so 90 allows 45 degrees either side.
    /// </summary>
    private static void RadiusDamage(Vector3 origin, Vector3 arcDir, float arc, WeaponPacket wp, float damageMod, DamageFalloffTypes falloffType, bool friendlyFire, int ignoreID)
    {
        if (wp.Radius <= 0)
            return;

        wp.DoHitParticles = false;

        targetBuffer.Clear();

        int count = Physics.OverlapSphereNonAlloc(origin, wp.Radius, PhysicsHelper.cBuffers[(int)PhysicsHelper.cBufferTypes.Default], 8389376);

        for (int i = 0; i < count; i++)
        {
            Collider col = PhysicsHelper.cBuffers[(int)PhysicsHelper.cBufferTypes.Default][i];
            int layer = col.gameObject.layer;

            if (layer == LayerHelper.level)
                continue;

            IHittable hittable = col.GetComponent<IHittable>();
            if (hittable == null)
                continue;

            // Different types might have different handling, let's rule out the wrong ones    
            if (!friendlyFire && hittable.Team == wp.Team)
                continue;

            if (ignoreID >= 0 && hittable.ID == ignoreID)
                continue;

            // To stop some wonkiness with a 'hit once!' type behavior
            if (targetBuffer.Contains(col.transform))
                continue;

            if (arc > 0)
            {
                Vector3 toVec = col.transform.position - origin;
                float angle = Vector3.Angle(arcDir, toVec);
                if (angle > arc / 2)
                    continue;
            }

            ImpactPacket ip;
            if (GetRadiusImpact(origin, wp.Radius, col, falloffType, damageMod, out ip))
            {
                hittable.ReceiveDamage(wp, ip);
                targetBuffer.Add(col.transform);
            }
        }

        // Debris is pushed only when physics quality is above 0, over twice the radius with 7.5
        // times the packet force.
        if (Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.PhysicsQuality) > 0)
        {
            Debris.PushDebris(origin, wp.Radius * 2f, wp.Force * 7.5f);
        }
    }    
    
    /// <summary>
    /// Constant falloff with a 0.05 damage scale, no friendly fire, and the source's own ID
    /// ignored.
    /// </summary>
    public static void MeleeDamage(Vector3 origin, Vector3 arcDir, float arc, WeaponPacket wp)
    {
        RadiusDamage(origin, arcDir, arc, wp, 0.05f, DamageFalloffTypes.Constant, false, wp.SourceID);
    }

    public static bool CanDamage(short sourceTeam, int sourceID, bool isSourcePlayer, short targetTeam, int TargetID, bool isTargetPlayer)
    {
        if(sourceTeam != targetTeam) 
            return true;

        // Different teams can always damage each other. On the same team the result is true when
        // source and target are the same entity or the target is not a player, because the middle
        // term is covered by the last one.
        return sourceID == TargetID || !isSourcePlayer && !isTargetPlayer || !isTargetPlayer;
    }

    public static float GetMagnitude(float dist, float radius)
    {        
        // Curve 2p - p², where p = 1 - dist/radius. It gives 1 at the centre, 0 at the edge, and
        // 0.75 at half radius.
        float pct = 1f - (dist / radius);

        return (2f * pct) - MathHelper.FPow(pct, 2);
    }

    /// <summary>
    /// Pushes objects outward from the origin, scaled by GetMagnitude. Objects in the layers
    /// matched by the first mask get ship forces, those matched by the second get projectile
    /// forces, and any others are ignored.
    /// </summary>
    public static void RadiusForce(Vector3 origin, float strength, float radius)
    {
        int count = Physics.OverlapSphereNonAlloc(origin, radius, PhysicsHelper.cBuffers[(int)PhysicsHelper.cBufferTypes.Default], 8389120);

        for (int i = 0; i < count; i++)
        {
            var go = PhysicsHelper.cBuffers[(int)PhysicsHelper.cBufferTypes.Default][i].gameObject;
            var dist = Vector3.Distance(origin, go.transform.position);
            var magnitude = GetMagnitude(dist, radius);
            var force = (go.transform.position - origin).normalized * strength * magnitude;

            if (((1 << go.layer) & 512) != 0)
            {
                Ship s = (go.GetComponent<Ship>());
                s.AddExternalForce(force, true, true);
            }
            else if (((1 << go.layer) & 8388608) != 0)
            {
                Projectile proj = go.GetComponent<Projectile>();
                proj.AddForce(force, true);
            }
        }

        if (Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.PhysicsQuality) > 0)
        {
            Debris.PushDebris(origin, radius * 2f, strength * 7.5f);
        }        
    }
    
    /// <summary>
    /// A bounceCount of 0 stops bouncing. The surface normal is flattened to the horizontal before
    /// the angle test. A maxSurfaceAngle or maxLifetime of 0 or less disables that limit.
    /// </summary>
    public static bool CanBounce(BounceData bd, int bounceCount, float lifetime, Vector3 impactDir, Vector3 impactPoint, Vector3 impactNormal)
    {
        if (bounceCount == 0)
            return false;

        if (bd.maxSurfaceAngle > 0)
        {
            impactNormal = Vector3.ProjectOnPlane(impactNormal, Vector3.up);
            float angle = Vector3.Angle(impactDir, impactNormal);
            // Did we hit the surface at a harsh angle? Then deal with it
            if (angle > bd.maxSurfaceAngle)
                return false;
        }

        if (bd.maxLifetime > 0)
        {
            if (lifetime > bd.maxLifetime)
                return false;
        }

        return true;
    }    
    
    /// <summary>
    /// Returns a yaw-only rotation. Random spread is uniform within plus or minus amount.
    /// </summary>
    public static Quaternion GetSpreadRotation(SpreadData spread, int projectileIndex, int projectileCount)
    {
        Quaternion q = Quaternion.identity;
        switch (spread.type)
        {
            case SpreadTypes.Random:
                {
                    float val = Random.Range(-1, 1f) * spread.amount;
                    q = Quaternion.Euler(new Vector3(0, val, 0));
                    break;
                }

            case SpreadTypes.Fan:
                {
                    // Pairs indices so each pair shares one fan step and odd indices take the
                    // negative side. Example: count 4 and amount 10 give +5, -5, +15 and -15 for
                    // indices 0 to 3.
                    bool isOdd = MathHelper.IsOdd(projectileCount);
                    int fanIndex = projectileIndex;
                    if (projectileIndex == 0)
                    {
                        if (!isOdd) fanIndex = 1;
                    }
                    else if (isOdd)
                    {
                        if (!MathHelper.IsOdd(projectileIndex))
                        {                            
                            fanIndex = fanIndex - 1;                            
                        }
                    }
                    else
                    {
                        if (!MathHelper.IsOdd(projectileIndex))
                            fanIndex += 1;
                    }

                    // Angle grows with the paired fan index; e.g. count 3, amount 10: index 0
                    // gives 0, indices 1 and 2 (fan index 1) give -(1/3*20+5) and +(1/3*20+5),
                    // about -11.7 and 11.7.
                    float val = MathHelper.FDiv(fanIndex, projectileCount) * spread.amount * 2;

                    if (projectileIndex > 0 && isOdd)
                            val += spread.amount / 2f;

                    if (MathHelper.IsOdd(projectileIndex))
                        val = -val;

                    q = Quaternion.Euler(new Vector3(0, val, 0));
                    break;
                }

            case SpreadTypes.Shotgun:
                {
                    float multiplier = 1;
                    // Uses integer division. Example: count 5 fires indices 0 to 2 at half spread
                    // and indices 3 and 4 at full spread.
                    if (projectileIndex <= projectileCount / 2)
                        multiplier = 0.5f;

                    float val = Random.Range(-1, 1f) * spread.amount * multiplier;
                    q = Quaternion.Euler(new Vector3(0, val, 0));
                    break;
                }
        }

        return q;
    }

    /// <summary>
    /// Shared by every RadiusDamage call and cleared at the start of each call. It stops a
    /// transform with several colliders from being hit more than once.
    /// </summary>
    private static List<Transform> targetBuffer = new List<Transform>(64);
}
