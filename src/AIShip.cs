using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Pathfinding;

public class AIShip : MonoBehaviour
{
    public enum MovementStyle
    {
        Free,
        Tank,
        Aircraft
    }

    public enum RestrictionFlags
    {
        None = 0,
        Left = 1 << 1,
        Right = 1 << 2,
        Forward = 1 << 3,
        Back = 1 << 4
    }

    [SerializeField] private float thinkTime = 1.0f;
    [FormerlySerializedAs("attackRange")] public float maxRange = -1.0f; //max weapon range
    public float prediction;
    public float minRange;
    public bool ignoresFriendlyFire;
    public bool preciseControl;
    public bool preciseAim;
    public bool weaponKnowledge;
    public bool advancedMovement;
    public bool suppress;
    public bool ramMines;
    public bool attackMines;
    public bool surrenders;
    public bool flanker;
    public bool backstabber;
    public bool melee;
    public bool minelayer;
    public float firingSwitchDelay = -1.0f;
    public float sightRange = 50.0f;
    public float hearingRange = 50.0f;
    public float fov = 105f;
    public float searchTime = 3.0f;
    public float provokeDuration = -1f;
    float provokeTimer = 0.0f;
    float lastAttackTime = 0;
    float perlinChargeTarget = 0.0f;
    float primaryFireTimer = 0.0f;
    float primaryDelayTimer = 0.0f;
    float secondaryFireTimer = 0.0f;
    float secondaryDelayTimer = 0.0f;
    float mineDelayTimer = 0.0f;
    bool primaryFired = false;
    bool secondaryFired = false;
    float primaryChargeTarget = 0.0f;
    AIData aiData = null;
    float satelliteLinkTimer = 0.0f;
    float aiModeTimer = 0.0f;
    public bool HasSatelliteLink => Ship.Room && Ship.Room.IsDiscovered;
    public AIModes AIMode { get; private set; } = AIModes.Idle;
    public EnemyPoint enemyPoint;
    public Portal teleport;
    [SerializeField] bool _readsNetwork = false;
    [SerializeField] bool _updatesNetwork = false;
    public bool ReadsNetwork => FormationLeader ? FormationLeader.AI.ReadsNetwork : aiData.flags.readNetwork;
    public bool UpdatesNetwork => FormationLeader ? FormationLeader.AI.UpdatesNetwork : aiData.flags.updateNetwork;
    float networkUpdateTimer = 0.0f;
    AINetwork _network = null;
    AIMovementPacket rotationPacket = new AIMovementPacket();

    [SerializeField] MovementStyle movementStyle;

    [Header("Dodging")]
    public bool dodgePrimary;
    public bool dodgeSecondary;
    public bool dodgeHoming;
    public bool dodgeMine;

    public float LastHealthPercent { get; private set; }
    public float DamageTaken { get; private set; }
    public bool FriendlyFire { get; private set; }
    public bool PrimarySplashDamage { get; private set; } = false;
    public bool SecondarySplashDamage { get; private set; } = false;

    public bool SuppressiveFire
    {
        get
        {
            var maxAngle = aiData.flags.preciseAim ? 15 : 45;

            return aiData.flags.suppress &&
                   TargetData.IsValid && !TargetData.IsVisible &&
                   TargetData.LastAngle <= maxAngle &&
                   TargetData.TimeSinceContact < aiData.searchTime.value * 0.5f &&
                   !Physics.Raycast(transform.position, transform.forward, TargetData.LastDistance, 65822);
        }
    }

    public float ThinkTime
    {
        get
        {
            if (Ship.ShipClass == ShipClasses.Rival)
            {
                // Rivals think faster with level. Level 0 gives 1 second, level 2 gives 1/7, about
                // 0.14 seconds.
                return 1.0f / ((Ship.Level * 3) + 1);
            }
            else
            {
                // With thinkTime 1 and a thinkRate of 0.5 this is about 0.67 seconds. Burning adds
                // 0.7, giving about 1.37.
                var val = aiData.thinkTime.value / (1.0f + Ship.AIModifier.thinkRate);
                if (Ship.IsBurning) val += 0.7f;
                return val;
            }
        }
    }

    public float FieldOfView
    {
        get
        {
            if (Ship.ShipClass == ShipClasses.Rival)
            {
                // Level 1 gives 60, which is raised to the 90 minimum. Level 8 gives 270, and
                // anything higher is capped there.
                var fov = (1 + Ship.Level) * 30;
                return Mathf.Clamp(fov, 90, 270);
            }
            else
            {
                return aiData.fov.value;
            }
        }
    }

    public float SpawnAttackTimer { get; private set; }
    public float SpawnTime { get; private set; }
    public TargetData TargetData { get; private set; } = new TargetData();

    int _projetileTarget = -1;
    public int ProjectileTarget { get => _projetileTarget; private set => _projetileTarget = value; }

    private float NetworkUpdateDelay
    {
        get
        {
            // Randomised between 1x and 5x ThinkTime so allied ships do not all read or write the
            // network on the same frame. With ThinkTime 0.5 the range is 0.5 to 2.5 seconds.
            return ThinkTime + UnityEngine.Random.Range(0.0f, ThinkTime * 4f);
        }
    }

    public virtual AINetwork Network
    {
        get
        {
            if (Ship.owner)
            {
                return Ship.owner.AI.Network;
            }
            else
            {
                if (!Ship.Room) return null;

                return Ship.Room.AINetwork; 
            }
        }
    }

    public Ship Ship { get; private set; }

    int formationLeaderId = -1;
    public Ship FormationLeader
    {
        get
        {
            if (formationLeaderId < 0) return null;

            return Entity.Get(formationLeaderId) as Ship;
        }
    }

    int escortTargetId = -1;
    public Ship EscortTarget
    {
        get
        {
            if (escortTargetId < 0) return null;

            return Entity.Get(escortTargetId) as Ship;
        }
    }
    /// <summary>
    /// Grows with the escorted ship's hull. At full hull it is 8 + 16 * 1.5 = 32, and at zero hull
    /// it is 16.
    /// </summary>
    float EscortMaxDist { get { return 8f + (16f * (0.5f + EscortTarget.HullPercent)); } }
    float EscortMinDist { get { return 8f + EscortTarget.CollisionRadius; } }

    public float ThinkTimer { get; private set; } = 0.0f;
    public float LastThinkTime { get; private set; }
    public bool ThinkThisFrame { get { return ThinkTimer <= 0.0f; } }
    public bool CanAttack
    {
        get
        {
            if (aiData.provokeTime && aiData.provokeTime.value > 0f && provokeTimer <= 0f) return false;

            return true;
        }
    }

    private float DodgeSkill
    {
        get
        {
            var baseLevel = Mathf.Min(1f, 0.25f + (Ship.Level * 0.1f));

            return Ship.HullPercent * Mathf.Clamp((TargetData.Distance / aiData.minRange.value), 0f, 1f);
        }
    }

    public void Init(AIData ad)
    {
        aiData = ad;
    }

    void Awake()
    {
        Ship = GetComponent<Ship>();
    }

    void LateThink()
    {
        if (!ThinkThisFrame) return;

        DamageTaken = 0f;
        LastHealthPercent = Ship.HullPercent;
    }

    public Vector3 AimAtTarget()
    {
        if (!TargetData.IsValid) return Vector3.zero;

        Vector3 targetDir = Vector3.zero;

        if (aiData.flags.melee)
        {
            var targetPos = PredictMeleePosition();
            var targetVec = targetPos - transform.position;
            targetDir = targetVec.normalized;
        }
        else
        {
            var weapon = Ship.Primary ? Ship.Primary : Ship.Secondary;
            var targetPos = PredictTargetPosition(weapon);
            targetDir = (targetPos - transform.position).normalized;
        }

        Rotate(new AIMovementPacket(targetDir, rank: 2));

        return targetDir;

    }

    void FireWeapons()
    {
        if (!TargetData.IsValid) return;

        if (SpawnAttackTimer > 0f) return;

        if (TargetData.IsVisible && TargetData.LastAngle <= 30f)
        {
            if (!aiData.flags.melee || TargetData.Distance <= (12f + Ship.CollisionRadius))
            {
                Ship.Emote(EmoteTypes.Attack);
            }
        }
        
        if (Ship.Primary)
        {
            var firingData = !aiData.firingData ? Ship.Primary.WeaponData.firingData :
                                        aiData.firingData;

            // A new burst or pause is rolled only once both the fire timer and the delay timer
            // have run out.
            if (primaryDelayTimer <= 0f && primaryFireTimer <= 0f)
            {
                // Each burst window either starts firing or starts a pause. burstWeight is the
                // chance of firing.
                if (RndHelper.Bool(firingData.burstWeight))
                {
                    primaryFireTimer = firingData.burstTime * RndHelper.Mod(0.5f);
                    // Snipers hold bursts 50% longer.
                    if (AIMode == AIModes.Snipe) primaryFireTimer *= 1.5f;
                    primaryFireTimer *= 1 + Ship.AIModifier.burstTime;
                }
                else
                {
                    primaryDelayTimer = firingData.burstDelay * RndHelper.Mod(0.5f);
                }
            }
        }

        if (Ship.Secondary)
        {
            var firingData = !aiData.firingData ? Ship.Secondary.WeaponData.firingData :
                                        aiData.firingData;

            if (secondaryDelayTimer <= 0f && secondaryFireTimer <= 0f)
            {
                if (RndHelper.Bool(firingData.burstWeight))
                {
                    secondaryFireTimer = firingData.burstTime * RndHelper.Mod(0.5f);
                    if (AIMode == AIModes.Snipe) secondaryFireTimer *= 1.5f;
                    secondaryFireTimer *= 1 + Ship.AIModifier.burstTime;
                }
                else
                {
                    secondaryDelayTimer = firingData.burstDelay * RndHelper.Mod(0.5f);
                }
            }
        }
    }

    void UpdateFiring()
    {
        // When attacking a mine there may be no valid ship target, so firing is not reset.
        if (AIMode != AIModes.AttackMine)
        {
            if (!TargetData.IsValid || !TargetData.IsVisibleToTarget)
            {
                ResetFiring();
                return;
            }
        }

        if (Ship.Primary)
        {
            // After a mine is dropped, primary fire waits for mineDelayTimer before the burst
            // resumes.
            if (mineDelayTimer > 0f)
            {
                mineDelayTimer -= Time.deltaTime;
            }
            else if (primaryFireTimer > 0f)
            {
                if (Ship.Primary.WeaponData.weaponFlags.charged && primaryChargeTarget < 0.1f) UpdateChargeTarget();
                
                // Aborting the burst also skips FireOrbitors for this frame.
                if (FriendlyFire || (Ship.Primary.IsSplashWeapon && PrimarySplashDamage)) //don't shoot while locked on to friendlies
                {
                    primaryFireTimer = 0f;
                }
                else
                {
                    primaryFireTimer -= Time.deltaTime;
                    // Charged weapons are held until they reach the rolled charge level, then
                    // released.
                    if (Ship.Primary.Charge < primaryChargeTarget)
                    {
                        Ship.Primary.ChargeUp();
                    }
                    else if (Ship.Primary.Fire())
                    {
                        if (!primaryFired)
                        {
                            primaryFired = true;
                        }
                        if (Ship.Primary.WeaponData.weaponFlags.charged) UpdateChargeTarget();
                    }

                    Ship.FireOrbitors();
                }
            }
            else if (primaryDelayTimer > 0f)
            {
                primaryDelayTimer -= Time.deltaTime;
            }
        }

        if (Ship.Secondary)
        {
            if (secondaryFireTimer > 0f)
            {
                if (FriendlyFire || (Ship.Secondary.IsSplashWeapon && SecondarySplashDamage)) //don't shoot while locked on to friendlies
                {
                    secondaryFireTimer = 0f;
                }
                else
                {
                    secondaryFireTimer -= Time.deltaTime;
                    if (Ship.Secondary.Fire())
                    {
                        if (!secondaryFired)
                        {
                            secondaryFired = true;
                        }
                    }
                }
            }
            else if (secondaryDelayTimer > 0f)
            {
                secondaryDelayTimer -= Time.deltaTime;
            }
        }

        // Ships without a primary still fire orbitors every frame.
        if (!Ship.Primary) Ship.FireOrbitors();
    }

    void ResetFiring()
    {
        primaryFireTimer = 0f;
        secondaryFireTimer = 0f;
        primaryDelayTimer = 0f;
        secondaryDelayTimer = 0f;
        mineDelayTimer = 0f;
        primaryFired = false;
        secondaryFired = false;
        primaryChargeTarget = 0f;
    }

    void UpdateChargeTarget()
    {
        if (aiData.flags.weaponKnowledge)
        {
            // Beyond min range a long charge (0.5 or 1.0) is worth it. Up close a quick 0.1 tap is
            // used.
            if (TargetData.LastDistance > aiData.minRange.value)
            {
                if (RndHelper.Bool())
                {
                    primaryChargeTarget = 0.5f;
                }
                else
                {
                    primaryChargeTarget = 1.0f;
                }
            }
            else
            {
                primaryChargeTarget = 0.1f;
            }
        }
        else
        {
            // Without weapon knowledge the charge level is rolled as 0.1 half the time, and 0.5 or
            // 1.0 a quarter of the time each.
            if (RndHelper.Bool(0.5f))
            {
                primaryChargeTarget = 0.1f;
            }
            else if (RndHelper.Bool())
            {
                primaryChargeTarget = 0.5f;
            }
            else
            {
                primaryChargeTarget = 1.0f;
            }
        }
    }

    public void SelectTarget(int id)
    {
        TargetData.id = id;
        TargetData.Update(this, false);
    }

    void LateUpdate()
    {
        if (Ship.ViewerMode) return;

        // ThinkTimer is reset here rather than in Update so that every ThinkThisFrame check during
        // this frame's Update sees the same true value.
        if (ThinkTimer <= 0.0f)
        {
            ThinkTimer = ThinkTime;
            LastThinkTime = Time.time;
        }

        if (Ship.IsTeleporting) teleport = null;
    }

    void ResetMovementPackets()
    {
        rotationPacket = new AIMovementPacket();
        movePacket = new AIMovementPacket();
    }

    void UpdateProvoke()
    {
        if (!ThinkThisFrame) return;

        if (aiData.provokeTime && provokeTimer > 0f)
        {
            // The provoke timer only runs down while the target is unseen, and ends at once if the
            // target is lost.
            if (!TargetData.IsValid) provokeTimer = 0f;
            else if (!TargetData.IsVisible) provokeTimer -= ThinkTime;
        }
    }

    void UpdateNetwork()
    {
        if (!Network || !ThinkThisFrame) return;

        networkUpdateTimer -= ThinkTime;
        if (networkUpdateTimer <= 0f)
        {
            networkUpdateTimer = NetworkUpdateDelay;
            if (UpdatesNetwork && TargetData.IsValid)
            {
                Network.UploadTargetInfo(TargetData);
            }
        }
    }

    public bool WantToOpenDoors()
    {
        return TargetData.IsValid && TargetData.TimeSinceContact < aiData.searchTime.value;
    }

    public bool IsPositionVisible(Vector3 pos)
    {
        // A blinded ship reports every position as visible. The blind behaviour relies on this to
        // keep firing at its last target.
        if (Ship.IsBlinded) return true;

        if (IsPositionInFOV(pos))
        {
            // The ray starts at height 0, so the check is done on the ground plane.
            var origin = new Vector3(transform.position.x, 0f, transform.position.z);
            var dir = pos - origin;

            // The range is squared. A ship hit by an enemy in the last 8 seconds sees out to 50
            // units (2500) regardless of sightRange.
            var range = Ship.TimeSinceDamagedByEnemy <= 8f ? 2500f : aiData.sightRange.value * aiData.sightRange.value;
            return dir.sqrMagnitude <= range && !Physics.Raycast(origin, dir, dir.magnitude, 65822);
        }
        else
        {
            return false;
        }
    }

    public bool IsPositionVisibleFrom(Vector3 pos, Vector3 from)
    {
        if (Ship.IsBlinded) return true;

        if (IsPositionInFOV(pos, from))
        {
            var origin = new Vector3(from.x, 0f, from.z);
            var dir = pos - origin;

            // The squared 6400 equals 80 units while the ship was damaged within searchTime.
            var range = Ship.TimeSinceDamagedByEnemy <= aiData.searchTime.value ? 6400f : aiData.sightRange.value * aiData.sightRange.value;

            return dir.sqrMagnitude <= range && !Physics.Raycast(origin, dir, dir.magnitude, 65822);
        }
        else
        {
            return false;
        }
    }

    bool IsAtNode(Node n)
    {
        var v = transform.position - n.transform.position;
        // Compares squared distance against 1 + r². With a radius of 2 the threshold is 5, about
        // 2.24 units.
        return v.sqrMagnitude <= 1f + Ship.CollisionRadius * Ship.CollisionRadius;
    }

    bool IsAtPoint(EnemyPoint p)
    {
        var v = transform.position - p.transform.position;
        return v.sqrMagnitude <= 1f + Ship.CollisionRadius * Ship.CollisionRadius;
    }

    bool IsAtPosition(Vector3 pos)
    {
        var v = transform.position - pos;
        return v.sqrMagnitude <= 1f + Ship.CollisionRadius * Ship.CollisionRadius;
    }

    public bool IsPositionInFOV(Vector3 pos)
    {
        return IsPositionInFOV(pos, FieldOfView);
    }

    public bool IsPositionInFOV(Vector3 pos, float fov)
    {
        if (Ship.IsBlinded) return true;

        return Vector3.Angle(transform.forward, pos - transform.position) <= (fov / 2.0f);
    }

    public bool IsPositionInFOV(Vector3 pos, Vector3 from)
    {
        if (Ship.IsBlinded) return true;

        return Vector3.Angle(transform.forward, pos - from) <= (FieldOfView / 2.0f);
    }

    static List<Ship> roomTargets = new List<Ship>();
    static List<Room> roomBuffer = new List<Room>(4);
    static List<Transform> nodeBuffer = new List<Transform>(8);
    static List<Vector3> pointBuffer = new List<Vector3>(64);

    Ship SearchRoomForTarget(Room room)
    {
        if (!room) return null;

        roomTargets.Clear();

        // roomTargets is static and shared by all ships, so it is cleared before any early return.
        if (room.IsSleeping) return null;

        foreach (var t in room.LocalEntities)
        {
            var s = t as Ship;
            if (s && s.Team != Ship.Team && s.ShipClass != ShipClasses.Structure)
            {
                if (IsPositionVisible(s.transform.position))
                {
                    roomTargets.Add(s);
                }
            }
        }

        // If no enemy in the room is visible, the nearest unseen one is taken, so the ship still
        // has a target to hunt.
        if (roomTargets.Count == 0)
        {
            foreach (var t in room.LocalEntities)
            {
                var s = t as Ship;
                if (s && s.Team != Ship.Team && s.ShipClass != ShipClasses.Structure)
                {
                    roomTargets.Add(s);
                }
            }
        }

        Ship target = null;
        float min = float.MaxValue;

        foreach (var t in roomTargets)
        {
            float d = (t.transform.position - transform.position).sqrMagnitude;
            
            if (d < min)
            {
                min = d;
                target = t;
            }
        }

        return target;
    }

    List<int> formation = new List<int>(4);
    public void SetEscortTarget(int escortTarget)
    {
        escortTargetId = escortTarget;
    }

    public Vector3 PredictTargetPosition(Weapon weapon)
    {
        if (!aiData.prediction)
        {
            return TargetData.LastPosition;
        }

        // Beam and ray weapons hit instantly, so leading the target does not apply.
        if (weapon.WeaponData.weaponType == WeaponTypes.Beam || weapon.WeaponData.weaponType == WeaponTypes.Ray)
        {
            return TargetData.LastPosition;
        }

        Vector3 pp = MathHelper.FirstOrderIntercept(transform.position, Vector3.zero, weapon.WeaponData.speed.value, TargetData.LastPosition, TargetData.Ship.Velocity);
        // Vector3.zero is the no-solution result from the intercept helper, so the ship falls back
        // to the last seen position.
        if (pp == Vector3.zero)
        {
            return TargetData.LastPosition;
        }

        // The prediction blend shrinks near the target. At 10 units mod is 0.5, and with
        // prediction 0.6 the blend is 0.65 * 0.5 = 0.325 toward the intercept point.
        var mod = Mathf.Clamp(TargetData.Distance / 20f, 0.25f, 1f);

        var pm = Mathf.Min(aiData.prediction.value + 0.05f, 1f) * mod;
        pp = (TargetData.LastPosition * (1f - pm)) + (pp * pm);

        return pp;
    }

    public Vector3 PredictMeleePosition()
    {
        if (!aiData.prediction)
        {
            return TargetData.LastPosition;
        }

        // Melee leads using the ship's own speed as the projectile speed.
        Vector3 pp = MathHelper.FirstOrderIntercept(transform.position, Vector3.zero, Ship.Velocity.magnitude, TargetData.LastPosition, TargetData.Ship.Velocity);
        if (pp == Vector3.zero)
        {
            return TargetData.LastPosition;
        }

        var pm = Mathf.Min(aiData.prediction.value + Ship.AIModifier.predictionBonus, 1f);
        pp = (TargetData.LastPosition * (1f - pm)) + (pp * pm);

        return pp;
    }

    AIMovementPacket movePacket = new AIMovementPacket();
    float sateliteLinkUpdateDelay = 12.0f;

    public void Rotate(AIMovementPacket newPacket)
    {
        // Replaces rather than merges, so the last Rotate call in the frame decides the heading.
        rotationPacket = newPacket;
    }

    public void LookAt(Vector3 pos, float speed = 1f, short rank = 1)
    {
        var packet = new AIMovementPacket(pos - transform.position, speed, rank);
        Rotate(packet);
    }

    void CheckForSplashDamage()
    {
        if (!ThinkThisFrame || !TargetData.IsValid) return;
        if ((!Ship.Primary || !Ship.Primary.IsSplashWeapon) && (!Ship.Secondary || !Ship.Secondary.IsSplashWeapon)) return;

        float r = Ship.CollisionRadius + 16f;
        int mask = 256;

        RaycastHit hit;

        var dirChecks = aiData.flags.weaponKnowledge ? 1 : 3;
        float minDist = float.MaxValue;
        var wayWide = 0.35f;
        for (int i = 0; i < dirChecks; i++)
        {
            var rayOrigin = transform.position;
            var aimOffset = i == 1 ? -transform.right * wayWide : i == 2 ? transform.right * wayWide : Vector3.zero;
            rayOrigin += aimOffset;

            if (Physics.Raycast(rayOrigin, transform.forward, out hit, r, mask))
            {
                minDist = Mathf.Min(minDist, hit.distance);
            }
        }

        if (!Ship.IsBlinded)
        {
            if (Ship.Primary)
            {
                PrimarySplashDamage = Ship.Primary.IsSplashWeapon && GetSplashRadius(Ship.Primary) >= minDist;
            }
            if (Ship.Secondary)
            {
                SecondarySplashDamage = Ship.Secondary.IsSplashWeapon && GetSplashRadius(Ship.Secondary) >= minDist;
            }
        }
        else
        {
            PrimarySplashDamage = false;
            SecondarySplashDamage = false;
        }
    }

    float GetSplashRadius(Weapon weapon)
    {
        var splashRadius = 0f;

        if (weapon.WeaponData.radius)
        {
            if (TargetData.IsVisibleToTarget && TargetData.Distance <= 4.0f + Ship.CollisionRadius && Ship.HullPercent < 0.25f)
            {
                return 2.0f + Ship.CollisionRadius;
            }

            splashRadius = 4.0f + Ship.CollisionRadius;
        }

        if (aiData.flags.weaponKnowledge)
        {
            if (weapon.WeaponData.areaOfEffectData || weapon.WeaponData.gravityWellData)
            {
                splashRadius += 8.0f + Ship.CollisionRadius;
            }
        }

        if (!TargetData.IsVisibleToTarget)
        {
            splashRadius *= 1.5f;
        }

        return splashRadius;
    }

    void CheckForFriendlyFire()
    {
        if (!ThinkThisFrame) return;

        FriendlyFire = false;

        if (Ship.IsBlinded || aiData.flags.ignoresFriendlyFire || !TargetData.IsValid) return;

        var hitCount = Physics.RaycastNonAlloc(transform.position,
                                               transform.forward,
                                               PhysicsHelper.hBuffers[0],
                                               TargetData.LastDistance,
                                               512);

        for (int i = 0; i < hitCount; i++)
        {
            var h = PhysicsHelper.hBuffers[0][i];

            if (h.transform == transform) continue;

            if (h.transform.GetComponent<Ship>().Team == Ship.Team)
            {
                FriendlyFire = true;
                break;
            }
        }
    }

    public void Anger(float amount, int sourceId)
    {
        var ship = Entity.Get(sourceId) as Ship;
        if (!ship) return;

        if (ship.Team != Ship.Team) Provoke();

        if (!TargetData.IsValid && ship.Team != Ship.Team)
        {
            SelectTarget(ship.ID);
        }

        if (TargetData.id == sourceId)
        {
            TargetData.DamageUpdate();
        }
        else
        {
            // The chance to switch to another attacker scales with damage. 10 damage on a 100-hull
            // ship gives 20%.
            if (UnityEngine.Random.Range(0f, 1f) < amount * 2f / Ship.MaxHull)
            {
                // Damage from a turret is credited to the ship that owns it.
                if (ship.ShipClass == ShipClasses.Turret) ship = ship.owner;
                if (ship.Team != Ship.Team) SelectTarget(ship.ID);
            }
        }
    }

    void Provoke()
    {
        if (!aiData.provokeTime) return;

        // Provoke lasts about provokeTime, varied by up to a third. While provokeTime is set and
        // this timer is zero, CanAttack is false.
        provokeTimer = aiData.provokeTime.value * RndHelper.Mod(0.33f);
    }

    void UpdateTurretTargets()
    {
        if (!TargetData.IsValid) return;

        foreach (var turret in Ship.Turrets)
        {
            // Turrets switch to this ship's target when they have none or when this ship saw its
            // target more recently.
            if (!turret.TargetData.IsValid || TargetData.TimeSinceContact < turret.TargetData.TimeSinceContact)
            {
                turret.SelectTarget(TargetData.id);
            }
        }
    }

    void OnSpawned()
    {
        // A fresh ship holds fire for 1 to 2 seconds of think time.
        SpawnAttackTimer = UnityEngine.Random.Range(1f, 2f);
        SpawnTime = Time.time;
    }

    void Update()
    {
        if (GameManager.IsPaused || Ship.ViewerMode) return;

        DamageTaken += Ship.DamageBuffer;

        if (Ship.IsStunned)
        {
            return;
        }

        if (Ship.State != global::Ship.StateTypes.Alive) return;

        ThinkTimer -= Time.deltaTime;

        if (ThinkThisFrame)
        {
            ResetMovementPackets();

            //Validate target id
            if (TargetData.IsValid)
            {
                // A target that is now on this ship's team, dead, despawned, or whose stored id no
                // longer matches the ship's ID is dropped before sights are updated.
                if (TargetData.Ship.Team == Ship.Team)
                {
                    TargetData.id = -1;
                }
                else if (TargetData.Ship.State == Ship.StateTypes.Dead ||
                    TargetData.Ship.State == Ship.StateTypes.Despawned ||
                    TargetData.id != TargetData.Ship.ID)
                {
                    TargetData.id = -1;
                }
            }

            if (CanAttack)
            {
                //Update sights
                var updateStale = false;
                if (HasSatelliteLink)
                {
                    satelliteLinkTimer -= ThinkTime;
                    if (satelliteLinkTimer <= 0f)
                    {
                        updateStale = true;
                        // The refresh interval grows as searchTime shrinks. With searchTime 3, 12
                        // / 3 = 4 seconds, varied by up to 50%.
                        satelliteLinkTimer = (sateliteLinkUpdateDelay / aiData.searchTime.value) * RndHelper.Mod(0.5f);
                    }
                }
                
                var checkForUpdates = false;
                if (Network)
                {
                    networkUpdateTimer -= ThinkTime;
                    if (networkUpdateTimer <= 0f)
                    {
                        // The network timer gates both reading and uploading, so both happen at
                        // most once per NetworkUpdateDelay.
                        checkForUpdates = ReadsNetwork;
                        networkUpdateTimer = NetworkUpdateDelay;
                    }
                }

                TargetData.Update(this, updateStale);

                if (!TargetData.IsValid || TargetData.TimeSinceContact >= aiData.searchTime.value)
                {
                    Ship.IdleEmote();
                }

                if (checkForUpdates && UpdatesNetwork && TargetData.IsValid)
                {
                    Network.UploadTargetInfo(TargetData);
                }

                if (Ship.Room)
                {
                    if (!TargetData.IsValid || (!TargetData.IsVisible && !TargetData.IsAudible))
                    {
                        //look in our room first
                        var roomTarget = SearchRoomForTarget(Ship.Room);

                        // Connected rooms are searched only if the ship's own room has no
                        // candidate, and the first room with a hit wins.
                        if (!roomTarget)
                        {
                            //look in connected rooms
                            foreach (var workingRoom in Ship.Room.connections)
                            {
                                roomTarget = SearchRoomForTarget(workingRoom.Key);
                                if (roomTarget)
                                {
                                    break;
                                }
                            }
                        }

                        if (roomTarget)
                        {
                            SelectTarget(roomTarget.ID);
                            TargetData.Update(this, updateStale);
                        }
                    }
                }

                UpdateTurretTargets();
                CheckForFriendlyFire();
                CheckForSplashDamage();

                if ((TargetData.IsValid && TargetData.IsVisibleToTarget) || AIMode == AIModes.AttackMine)
                {
                    if (SpawnAttackTimer > 0f)
                    {
                        if (Ship.IsSpawn) //don't think about spawn points
                        {
                            // Spawn ships count down their initial attack delay three times as
                            // fast.
                            SpawnAttackTimer -= ThinkTime * 3f;
                        }
                        else
                        {
                            SpawnAttackTimer -= ThinkTime;
                        }
                    }

                    if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
                    {
                        Ship.Emote(EmoteTypes.Alert);
                    }
                }
            }

            UpdateProvoke();

            if (aiModeTimer > 0f)
            {
                aiModeTimer -= ThinkTime;
                if (aiModeTimer <= 0f)
                {
                    SelectMode();
                }
            }

            if (movementRestrictionClearTimer > 0f)
            {
                movementRestrictionClearTimer -= ThinkTime;
                if (movementRestrictionClearTimer <= 0f)
                {
                    movementRestrictions = RestrictionFlags.None;
                }
            }

            if (pathingAvoidMinesTimer > 0f)
            {
                pathingAvoidMinesTimer -= ThinkTime;
                if (pathingAvoidMinesTimer <= 0f)
                {
                    // Sets the tag bit again that DodgeMines cleared, allowing paths through it
                    // once the timer expires.
                    Ship.Seeker.traversableTags |= 1 << 4;
                }
            }

            if (pathingAvoidDangerTimer > 0f)
            {
                pathingAvoidDangerTimer -= ThinkTime;
                if (pathingAvoidDangerTimer <= 0f)
                {
                    // Sets the tag bit again that DodgeDanger cleared.
                    Ship.Seeker.traversableTags |= 1 << 3;
                }
            }
        }

        //Validate AI Mode
        if (AIMode == AIModes.Idle) SelectMode();

        //Get direction to target
        switch (AIMode)
        {
            case AIModes.Dogfight:
                {
                    Dogfight();
                }
                break;

            case AIModes.Snipe:
                {
                    Snipe();
                }
                break;

            case AIModes.Patrol:
                {
                    Patrol();
                }
                break;

            case AIModes.Roam:
                {
                    Roam();
                }
                break;

            case AIModes.Surrender:
                {
                    Surrender();
                }
                break;

            case AIModes.Formation:
                {
                    FormationMovement();
                }
                break;

            case AIModes.AttackMine:
                {
                    AttackMine();
                }
                break;

            case AIModes.RamMine:
                {
                    RamMine();
                }
                break;

            case AIModes.Flank:
                {
                    Flank();
                }
                break;

            case AIModes.Retreat:
                {
                    Retreat();
                }
                break;

            case AIModes.ClearObstacle:
                {
                    ClearObstacle();
                }
                break;

            case AIModes.Harass:
                {
                    Harass();
                }
                break;

            case AIModes.Hunt:
                {
                    Hunt();
                }
                break;

            case AIModes.Escort:
                {
                    Escort();
                }
                break;

            case AIModes.Sentry:
                {
                    Sentry();
                }
                break;

            case AIModes.Prowl:
                {
                    Prowl();
                }
                break;

            case AIModes.Turret:
                {
                    Turret();
                }
                break;
            case AIModes.Circle:
                {
                    Circle();
                }
                break;
        }

        // Dodges run after the mode step. Their rank-4 packets are merged with the mode's rank-1
        // moves and can take precedence over them before ApplyMovementPackets.
        ReactToMines();
        ReactToOwnWeapons();

        DodgeWeapons();
        DodgeHomingProjectiles();
        DodgeDangerProjectiles();
        DodgeTargeting();
        DodgeMines();
        DodgeDanger();
        DoDodge();

        ReactToBlind();

        // Movement is applied before firing so shots leave along this frame's heading.
        ApplyMovementPackets();
        UpdateFiring();

        // Runs last so that SurrenderThisFrame, checked during the mode step, still compares
        // against the hull percent from the previous think.
        LateThink();
    }

    void SelectMode()
    {
        switch (aiData.profile)
        {
            case AIProfiles.Melee:
                SelectMeleeMode();
                break;

            case AIProfiles.Mook:
                SelectMookMode();
                break;

            case AIProfiles.Hunter:
                SelectHunterMode();
                break;

            case AIProfiles.Skirmisher:
                SelectSkirmisherMode();
                break;

            case AIProfiles.Defender:
                SelectDefenderMode();
                break;

            case AIProfiles.Tank:
                SelectTankMode();
                break;

            case AIProfiles.Turret:
                SelectTurretMode();
                break;

            case AIProfiles.Artillery:
                SelectArtilleryMode();
                break;

            case AIProfiles.Stalker:
                SelectStalkerMode();
                break;

            case AIProfiles.Sentry:
                SelectSentryMode();
                break;
        }
    }

    void SelectMeleeMode()
    {
        if (TargetData.IsValid && TargetData.TimeSinceContact <= aiData.searchTime.value)
        {
            SetDogfight();
        }
        else
        {
            // Ship.Room must be set here, since these selectors read its connections directly.
            if (Ship.Room.connections.Count == 2)
            {
                SetHunt();
            }
            else
            {
                if (Ship.Room.IsDiscovered)
                {
                    SetHunt();
                }
                else
                {
                    SetRoam();
                }
            }
        }
    }

    void SelectMookMode()
    {
        if (TargetData.IsValid && TargetData.TimeSinceContact <= aiData.searchTime.value)
        {
            SetDogfight();
        }
        else
        {
            if (Ship.Room.connections.Count == 2)
            {
                SetHunt();
            }
            else
            {
                SetRoam();
            }
        }
    }

    void SelectHunterMode()
    {
        if (TargetData.IsValid && TargetData.TimeSinceContact <= aiData.searchTime.value)
        {
            SetDogfight();
        }
        else
        {
            if (Ship.Room.connections.Count == 2)
            {
                SetHunt();
            }
            else
            {
                if (Ship.Room.IsDiscovered)
                {
                    SetHunt();
                }
                else
                {
                    SetRoam();
                }
            }
        }
    }

    void SelectSkirmisherMode()
    {
        if (TargetData.IsValid && TargetData.TimeSinceContact <= aiData.searchTime.value)
        {
            if (Ship.HullPercent < 0.35f && RndHelper.Bool())
            {
                SetRetreat();
            }
            else
            {
                if (Ship.Room.connections.Count >= 3 && RndHelper.Bool())
                {
                    SetDogfight();
                }
                else
                {
                    SetHarass();
                }
            }
        }
        else
        {
            if (!Ship.Room.IsDiscovered && Ship.HullPercent < 0.35f)
            {
                SetSnipe();
            }
            else
            {
                SetHunt();
            }
        }
    }

    void SelectDefenderMode()
    {
        if (TargetData.IsValid && !TargetData.IsVisibleToTarget && Ship.DeltaDamagePercent > 0.35f && Ship.TimeSinceDamaged <= aiData.searchTime.value)
        {
            SetHunt();
        }
        else
        {
            if (TargetData.IsValid && TargetData.TimeSinceContact <= aiData.searchTime.value)
            {
                if (Ship.Room.connections.Count > 1 && Ship.HullPercent < 0.35f && RndHelper.Bool(0.25f))
                {
                    SetRetreat();
                }
                else
                {
                    if (Ship.Room.connections.Count == 2)
                    {
                        SetDogfight();
                    }
                    else
                    {
                        SetSnipe();
                    }
                }
            }
            else
            {
                if (Ship.Room.connections.Count == 2)
                {
                    SetHunt();
                }
                else
                {
                    SetSnipe();
                }
            }
        }
    }

    void SelectTankMode()
    {
        if (TargetData.IsValid && TargetData.TimeSinceContact <= aiData.searchTime.value)
        {
            SetPatrol();
        }
        else
        {
            if (Ship.Room.connections.Count == 2)
            {
                SetProwl();
            }
            else
            {
                SetPatrol();
            }
        }
    }

    void SelectTurretMode()
    {
        SetTurret();
    }

    void SelectSentryMode()
    {
        SetSentry();
    }

    void SelectArtilleryMode()
    {
        if (TargetData.IsValid && TargetData.TimeSinceContact <= aiData.searchTime.value)
        {
            if (Ship.HullPercent < 0.35f)
            {
                SetRetreat();
            }
            else if (!TargetData.IsVisibleToTarget && Ship.DeltaDamagePercent > 0.25f && Ship.TimeSinceDamaged <= aiData.searchTime.value)
            {
                SetHunt();
            }
            else
            {
                if (Ship.Room.connections.Count == 2 || TargetData.Ship.HullPercent <= 0.25f)
                {
                    SetDogfight();
                }
                else
                {
                    SetSnipe();
                }
            }
        }
        else
        {
            if (Ship.Room.connections.Count == 2)
            {
                SetHunt();
            }
            else
            {
                SetRoam();
            }
        }
    }

    void SelectStalkerMode()
    {
        if (TargetData.IsValid && TargetData.TimeSinceContact <= aiData.searchTime.value)
        {
            if (Ship.HullPercent < 0.35f && RndHelper.Bool())
            {
                SetRetreat();
            }

            // Not an else branch: the retreat chosen above can be replaced by the next test.
            if (TargetData.IsAimingAtMe && RndHelper.Bool())
            {
                SetRetreat();
            }
            else
            {
                SetDogfight();
            }
        }
        else
        {
            if (Ship.HullPercent < 0.35f)
            {
                SetRoam();
            }
            else
            {
                SetHunt();
            }
        }
    }

    //Move code
    float afterburnPacket = 0f;
    float afterburnDuration = 1.5f;

    void Afterburn()
    {
        // Max keeps an already longer burn instead of cutting it short. The base of 1.5 seconds is
        // varied by up to 50%.
        afterburnPacket = Mathf.Max(afterburnPacket, afterburnDuration * RndHelper.Mod(0.5f));
    }

    void ApplyMovementPackets()
    {
        if (rotationPacket.dir != Vector3.zero)
        {
            Ship.LookRotate(rotationPacket.dir, rotationPacket.speed);
        }

        if (movePacket.dir != Vector3.zero)
        {
            Ship.Move(movePacket.dir, movePacket.speed);
        }

        if (afterburnPacket > 0f)
        {
            // Burning into a wall in front is cancelled.
            if ((movementRestrictions & RestrictionFlags.Forward) != 0)
            {
                afterburnPacket = 0f;
            }
            else
            {
                Ship.AfterburnContinous();
                afterburnPacket -= Time.deltaTime;
            }
        }
    }

    public bool IsMovementValid(Vector3 moveDir, float moveDist)
    {
        var mask = -2147483392;

        return !Physics.Raycast(transform.position, moveDir, moveDist, mask);
    }

    public void MoveTo(Vector3 goal)
    {
        MoveTo(goal, aiData.movementStyle);
    }

    public void MoveTo(Vector3 goal, MovementStyle movementStyle)
    {
        // Goals within 1 unit count as reached and nothing is queued.
        var arrivalRange = 1;

        float distToGoal = Vector3.Distance(transform.position, goal);
        if (distToGoal < arrivalRange)
        {
            return;
        }

        // With a clear straight line the ship flies directly and drops the path. Otherwise it
        // follows the pathfinder's next waypoint.
        var amValid = IsMovementValid(goal - transform.position, distToGoal);

        var dir = Vector3.zero;

        if (amValid)
        {
            Ship.Agent.usingPath = false;
            dir = goal - transform.position;
        }
        else
        {
            Ship.Agent.GetPath(goal);
            if (Ship.Agent.IsPathValid)
            {
                dir = Ship.Agent.NextPathWaypoint - transform.position;
            }
        }

        if (dir != Vector3.zero)
        {
            if (movementStyle == MovementStyle.Tank)
            {
                //Tank shouldn't move until facing forward
                var angle = Vector3.Angle(transform.forward, dir);
                var maxAngle = 25;
                // Tanks only drive forward once within 25 degrees of the goal, and turn in place
                // otherwise.
                if (angle <= maxAngle)
                {
                    Move(new AIMovementPacket(transform.forward));
                }
            }
            else
            {
                //Move towards goal
                if (movementStyle == MovementStyle.Aircraft)
                {
                    if ((movementRestrictions & RestrictionFlags.Forward) == 0)
                    {
                        Move(new AIMovementPacket(transform.forward));
                    }
                }
                else
                {
                    Move(new AIMovementPacket(dir));

                    // Free movers strafe toward the goal while facing a target seen in the last 3
                    // seconds.
                    if (TargetData.IsValid && CanAttack && TargetData.TimeSinceContact < 3.0f)
                    {
                        //look at target if target is valid but we are not in a mode that does it already
                        dir = TargetData.LastPosition - transform.position;
                    }
                }
            }
            //Turn towards goal
            Rotate(new AIMovementPacket(dir));
        }
    }

    public void DoDirectMove(Vector3 dir, short rank)
    {
        Move(new AIMovementPacket(dir, 1.0f, rank));
    }

    void Move(AIMovementPacket newPacket)
    {
        // Packets are merged by rank through Combine, unlike Rotate, where the last call in a
        // frame wins.
        movePacket = AIMovementPacket.Combine(movePacket, newPacket);
    }

    //FORMATION STUFF
    public void SetFormation(Ship leader)
    {
        formationLeaderId = leader.ID;
        FormationLeader.AI.AddFormationMember(Ship.ID);
        AIMode = AIModes.Formation;

        // The first member sits back-left of the leader and every later member back-right, spaced
        // by the sum of both radii. Radii of 2 and 1 give an offset of (-3, 0, -3).
        var myPlace = FormationLeader.AI.formation.IndexOf(Ship.ID);
        var place = myPlace == 0 ? new Vector3(-1f, 0f, -1f) : new Vector3(1f, 0f, -1f);
        var padding = FormationLeader.CollisionRadius + Ship.CollisionRadius;

        formationOffset = place * padding;
    }

    public Vector3 formationOffset = new Vector3();

    void FormationMovement()
    {
        if (!ThinkThisFrame) return;

        // Leaving formation removes this ship from the leader's list so indices for later joiners
        // stay meaningful.
        if (!FormationLeader || FormationLeader.State != Ship.StateTypes.Alive || FormationLeader.AI.AIMode == AIModes.Surrender)
        {
            if (FormationLeader)
            {
                FormationLeader.AI.RemoveFormationMember(Ship.ID);
            }
            formationLeaderId = -1;
            SelectMode();
            return;
        }

        var dest = FormationLeader.transform.TransformPoint(formationOffset);
        var dist = (transform.position - dest).magnitude;

        // Within half a radius the member holds position. Beyond that it corrects each axis whose
        // error exceeds 0.2 radius, at rank 3.
        if (dist > Ship.CollisionRadius * 0.5f)
        {
            Vector3 dir = dest - transform.position;
            var localDir = transform.InverseTransformDirection(dir);

            var threshhold = Ship.CollisionRadius * 0.2f;

            if (localDir.x < -threshhold)
            {
                DoDirectMove(-transform.right, 3);
            }
            if (localDir.x > threshhold)
            {
                DoDirectMove(transform.right, 3);
            }
            if (localDir.z < -threshhold)
            {
                DoDirectMove(-transform.forward, 3);
            }
            if (localDir.z > threshhold)
            {
                DoDirectMove(transform.forward, 3);
            }
        }

        //Validate target id
        if (!TargetData.IsValid || (!TargetData.IsVisible && !TargetData.IsAudible))
        {
            Rotate(new AIMovementPacket(FormationLeader.transform.forward));
        }
        else if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
        {
            AimAtTarget();
            FireWeapons();
        }
    }

    void AddFormationMember(int id)
    {
        formation.Add(id);
    }

    void RemoveFormationMember(int id)
    {
        formation.Remove(id);
    }

    //DOGFIGHT AI
    void SetDogfight()
    {
        AIMode = AIModes.Dogfight;
        aiModeTimer = aiData.ModeTime;
    }

    void Dogfight()
    {
        if (!ThinkThisFrame || FormationLeader) return;

        if (EscortTarget)
        {
            var escortDist = UnityEngine.Vector3.Distance(transform.position, EscortTarget.transform.position);
            bool toFar = escortDist > EscortMaxDist;

            if (toFar)
            {
                SetEscort();
            }
            return;
        }

        if (aiData.flags.surrenders && SurrenderThisFrame)
        {
            SetSurrender();
            return;
        }

        if (enemyPoint)
        {
            if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
            {
                enemyPoint = null;
            }
            else
            {
                MoveToEnemyPoint();
            }
        }
        else if (TargetData.IsValid)
        {
            if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
            {
                float tooClose = aiData.minRange.value;
                float tooFar = aiData.maxRange.value, mod = tooFar - tooClose;
                if (aiData.flags.weaponKnowledge && TargetData.LastPrimaryFire.LastFireTime > 0f && TargetData.IsAimingAtMe)
                {
                    var weaponMax = TargetData.LastPrimaryFire.MaxRange;
                    var weaponMin = TargetData.LastPrimaryFire.MinRange;
                    // A short-range enemy gun (under 20) pushes the keep-away band just outside
                    // its reach while keeping the band's width.
                    if (tooClose < weaponMax && weaponMax < 20f)
                    {
                        tooClose = weaponMax + Ship.CollisionRadius;
                        tooFar = tooClose + mod;
                    }
                    else if (tooClose > weaponMin)
                    {
                        tooFar = weaponMin;
                        tooClose = tooFar - mod;
                        tooClose = Mathf.Max(tooClose, 2f + Ship.CollisionRadius + TargetData.Ship.CollisionRadius);
                    }
                }

                //Afterburn
                if (aiData.flags.afterburn)
                {
                    if (aiData.flags.melee)
                    {
                        if (TargetData.Angle <= 45f && TargetData.Distance > 16f + Ship.CollisionRadius)
                        {
                            Afterburn();
                        }
                    }
                    else if (RndHelper.Bool(ThinkTime))
                    {
                        var burnDist = tooClose + 12f;
                        var burnAngle = 30f;
                        if (aiData.flags.weaponKnowledge)
                        {
                            if (TargetData.IsAimingAtMe)
                            {
                                burnDist += 8f;
                            }

                            // The burn distance shrinks when the target has less hull than this
                            // ship. Equal hull leaves it at tooClose + 12, while a target at a
                            // quarter of this ship's hull takes off 0.75 * tooClose.
                            burnDist -= tooClose * (1f - Mathf.Clamp((TargetData.Ship.HullPercent / Ship.HullPercent), 0.25f, 1f));
                            burnAngle *= Mathf.Clamp(tooFar / TargetData.LastDistance, 0.5f, 3f);
                        }

                        if (TargetData.Angle <= burnAngle && TargetData.Distance >= burnDist)
                        {
                            Afterburn();
                        }
                    }
                }

                if (aiData.flags.backstabber)
                {
                    var fromTarget = transform.position - TargetData.LastPosition;
                    // Behind the target (more than 90 degrees from its facing) the ship closes in
                    // to zero minimum distance.
                    if (Vector3.Angle(fromTarget, TargetData.Transform.forward) > 90f)
                    {
                        tooClose = 0f;
                        tooFar = mod;
                    }
                }

                if (aiData.flags.flanker && TargetData.LastDistance < tooFar)
                {
                    SetFlank();
                    return;
                }
                else if (aiData.flags.advancedMovement)
                {
                    var localTargetDir = transform.InverseTransformDirection(TargetData.LastPosition - transform.position);
                    if (TargetData.LastDistance > tooFar)
                    {
                        // When the preferred direction is blocked, the ship moves the other way
                        // rather than pushing into the wall.
                        if (localTargetDir.z > 0)
                        {
                            if ((movementRestrictions & RestrictionFlags.Forward) == 0)
                            {
                                DoDirectMove(Ship.transform.forward, rank: 1);
                            }
                            else
                            {
                                DoDirectMove(-Ship.transform.forward, rank: 1);
                            }
                        }
                        else
                        {
                            if ((movementRestrictions & RestrictionFlags.Back) == 0)
                            {
                                DoDirectMove(-Ship.transform.forward, rank: 1);
                            }
                            else
                            {
                                DoDirectMove(Ship.transform.forward, rank: 1);
                            }
                        }

                        if (localTargetDir.x > Ship.CollisionRadius)
                        {
                            if ((movementRestrictions & RestrictionFlags.Right) == 0)
                            {
                                DoDirectMove(Ship.transform.right, rank: 1);
                            }
                        }
                        else if (localTargetDir.x < -Ship.CollisionRadius)
                        {
                            if ((movementRestrictions & RestrictionFlags.Left) == 0)
                            {
                                DoDirectMove(-Ship.transform.right, rank: 1);
                            }
                        }
                    }
                    else if (TargetData.LastDistance < tooClose)
                    {
                        if (localTargetDir.z > 0)
                        {
                            DoDirectMove(-Ship.transform.forward, rank: 1);
                        }
                        else
                        {
                            DoDirectMove(Ship.transform.forward, rank: 1);
                        }

                        if (localTargetDir.x > Ship.CollisionRadius)
                        {
                            if ((movementRestrictions & RestrictionFlags.Left) == 0)
                            {
                                DoDirectMove(-Ship.transform.right, rank: 1);
                            }
                            else
                            {
                                DoDirectMove(Ship.transform.right, rank: 1);
                            }
                        }
                        else if (localTargetDir.x < -Ship.CollisionRadius)
                        {
                            if ((movementRestrictions & RestrictionFlags.Right) == 0)
                            {
                                DoDirectMove(Ship.transform.right, rank: 1);
                            }
                            else
                            {
                                DoDirectMove(-Ship.transform.right, rank: 1);
                            }
                        }
                    }
                    else if (TargetData.LastAngle > 15.0f)
                    {
                        if (localTargetDir.z > 0)
                        {
                            if ((movementRestrictions & RestrictionFlags.Forward) == 0)
                            {
                                DoDirectMove(Ship.transform.forward, rank: 1);
                            }
                            else
                            {
                                DoDirectMove(-Ship.transform.forward, rank: 1);
                            }
                        }
                        else
                        {
                            if ((movementRestrictions & RestrictionFlags.Back) == 0)
                            {
                                DoDirectMove(-Ship.transform.forward, rank: 1);
                            }
                            else
                            {
                                DoDirectMove(Ship.transform.forward, rank: 1);
                            }
                        }
                    }
                }
                else
                {
                    if (TargetData.LastDistance > tooFar)
                    {
                        DoDirectMove(Ship.transform.forward, rank: 1);
                    }
                    else if (TargetData.LastDistance < tooClose)
                    {
                        DoDirectMove(-Ship.transform.forward, rank: 1);
                    }
                    else if (TargetData.LastAngle > 15.0f)
                    {
                        DoDirectMove(Ship.transform.forward, rank: 1);
                    }
                }

                var targetDir = AimAtTarget();

                if (aiData.flags.preciseAim)
                {
                    // Precise aimers hold fire until the target is within 45 degrees of the nose.
                    if (Vector3.Angle(transform.forward, targetDir) <= 45)
                    {
                        FireWeapons();
                    }
                }
                else
                {
                    FireWeapons();
                }
            }
            else
            {
                //Move towards last position
                if ((transform.position - TargetData.LastPosition).sqrMagnitude <= 1.0f ||
                    TargetData.TimeSinceContact > aiData.searchTime.value)
                {
                    SelectMode();
                }
                else
                {
                    MoveTo(TargetData.LastPosition);

                    //Fire on last known position if applicable
                    if (SuppressiveFire)
                    {
                        FireWeapons();
                    }
                }
            }
        }
        else
        {
            SelectMode();
        }
    }

    //TURRET
    void SetTurret()
    {
        AIMode = AIModes.Turret;
        aiModeTimer = aiData.ModeTime;
    }

    void Turret()
    {
        if (!ThinkThisFrame) return;
        if (Ship.owner.State != Ship.StateTypes.Alive) return;

        if (!TargetData.IsValid || TargetData.TimeSinceContact > aiData.searchTime.value)
        {
            LookAt(transform.position + Ship.owner.transform.forward);
        }
        else if (TargetData.IsValid)
        {
            if (TargetData.TimeSinceContact <= aiData.searchTime.value)
            {
                AimAtTarget();
            }

            if (TargetData.IsVisible)
            {
                FireWeapons();
            }
            else if (SuppressiveFire)
            {
                FireWeapons();
            }
        }
    }

    //HARASS AI
    void SetHarass()
    {
        AIMode = AIModes.Harass;
        aiModeTimer = 0.0f;
        harassNode = null;
    }

    Transform harassNode = null;

    void Harass()
    {
        if (!ThinkThisFrame) return;
        if (TargetData.IsValid && (TargetData.IsVisible || TargetData.IsAudible))
        {
            if (TargetData.TimeSinceContact <= aiData.searchTime.value)
            {
                if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
                {
                    AimAtTarget();
                    FireWeapons();
                }

                //move forward or back
                if (TargetData.LastDistance < aiData.minRange.value)
                {
                    DoDirectMove(-transform.forward, rank: 1);
                }

                //Cleanup move to check
                if (harassNode)
                {
                    if (IsAtPosition(harassNode.position))
                    {
                        harassNode = null;
                    }
                }

                if (!harassNode)
                {
                    nodeBuffer.Clear();

                    //get nearby node within range
                    foreach (var rc in Ship.Room.connections)
                    {
                        var reach = Ship.Room.IsReachable(rc.Key);
                        if (reach)
                        {
                            var distToTarget = (transform.position - rc.Key.transform.position).sqrMagnitude;
                            var targetToTarget = (TargetData.LastPosition - rc.Key.transform.position).sqrMagnitude;
                            // Prefers connected rooms that are closer to this ship than to the
                            // target, which keeps distance from the target.
                            if (distToTarget < targetToTarget)
                            {
                                nodeBuffer.Add(rc.Key.roamPath.GetRandomElement().transform);
                            }
                        }
                    }

                    // Falls back to any connected room, and then to this room's own roam path.
                    if (nodeBuffer.Count == 0)
                    {
                        foreach (var rc1 in Ship.Room.connections)
                        {
                            nodeBuffer.Add(rc1.Key.roamPath.GetRandomElement().transform);
                        }
                    }

                    if (nodeBuffer.Count == 0)
                    {
                        foreach (var point in Ship.Room.roamPath)
                        {
                            nodeBuffer.Add(point.transform);
                        }
                    }

                    harassNode = nodeBuffer.GetRandomElement();
                }
                else
                {
                    MoveTo(harassNode.position, MovementStyle.Free);
                }
            }
            else
            {
                //Change mode on target search fail
                SelectMode();
            }
        }
        else
        {
            //Change mode on no target
            SelectMode();
        }
    }

    //ESCORT
    void SetEscort()
    {
        AIMode = AIModes.Escort;
        aiModeTimer = 0.0f;
    }

    public void Escort()
    {
        if (!ThinkThisFrame) return;

        if (!EscortTarget || EscortTarget.State != Ship.StateTypes.Alive)
        {
            escortTargetId = -1;
            SelectMode();
            return;
        }

        if (TargetData.IsValid)
        {
            //Is Visible
            if (TargetData.IsVisible || TargetData.IsAudible)
            {
                AimAtTarget();

                if (TargetData.IsVisibleToTarget)
                {
                    FireWeapons();
                }
            }

            //move forward or back
            if (TargetData.LastDistance < aiData.minRange.value)
            {
                DoDirectMove(-transform.forward, rank: 1);
            }
        }

        var targetDist = Vector3.Distance(transform.position, EscortTarget.transform.position);
        if (targetDist > EscortMinDist)
        {
            MoveTo(EscortTarget.transform.position, MovementStyle.Free);
        }
        else
        {
            SelectMode();
        }
    }

    //HUNT AI
    void SetHunt()
    {
        AIMode = AIModes.Hunt;
        aiModeTimer = aiData.ModeTime;
        huntNode = null;
        teleport = null;
    }

    Transform huntNode = null;

    public void Hunt()
    {
        if (!ThinkThisFrame) return;

        if (EscortTarget)
        {
            var escortDist = Vector3.Distance(transform.position, EscortTarget.transform.position);
            bool toFar = escortDist > EscortMaxDist;

            if (toFar)
            {
                SetEscort();
            }
        }
        else
        {
            if (enemyPoint)
            {
                if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
                {
                    enemyPoint = null;
                }
                else
                {
                    MoveToEnemyPoint();
                    return;
                }
            }

            if (TargetData.IsValid)
            {
                if (TargetData.IsVisible || TargetData.IsAudible)
                {
                    SelectMode();
                    return;
                }
            }

            if (teleport)
            {
                MoveTo(teleport.transform.position, MovementStyle.Free);
            }
            else if (huntNode)
            {
                if (IsAtPosition(huntNode.position))
                {
                    huntNode = null;
                }
                else
                {
                    MoveTo(huntNode.position, MovementStyle.Free);
                }
            }
            else
            {
                if (aiData.flags.weaponKnowledge && RndHelper.Bool()) //ai use teleports
                {
                    roomBuffer.Clear();
                    foreach (var rc in Ship.Room.teleports) //think about teleporting
                    {
                        // Only teleports to rooms with a higher Id that contain the player are
                        // considered.
                        if (rc.Key > Ship.Room.Id && Composer.Level.rooms[rc.Key].ContainsPlayer)
                        {
                            roomBuffer.Add(Composer.Level.rooms[rc.Key]);
                        }
                    }
                    
                    if (roomBuffer.Count > 0)
                    {
                        var nextRoom = roomBuffer.GetRandomElement();
                        foreach (var rc in Ship.Room.teleports)
                        {
                            if (rc.Key == nextRoom.Id)
                            {
                                teleport = rc.Value;
                                return;
                            }
                        }
                    }
                }

                //Fly towards a connected node
                if (Ship.Room.ContainsEnemy(Ship.Team))
                {
                    huntNode = Ship.Room.roamPath.GetRandomElement().transform;
                }
                else
                {
                    roomBuffer.Clear();
                    foreach (var item in Ship.Room.connections)
                    {
                        if (item.Key.ContainsEnemy(Ship.Team) && Ship.Room.IsReachable(item.Key))
                        {
                            roomBuffer.Add(item.Key);
                        }
                    }

                    if (roomBuffer.Count > 0)
                    {
                        var nextRoom = roomBuffer.GetRandomElement();
                        huntNode = nextRoom.roamPath.GetRandomElement().transform;
                    }
                    else
                    {
                        huntNode = Ship.Room.roamPath.GetRandomElement().transform;
                    }
                }
            }
        }
    }

    //SNIPE
    void SetSnipe()
    {
        AIMode = AIModes.Snipe;
        aiModeTimer = aiData.ModeTime;
    }

    void ResetSnipe()
    {
        peekPos = MathHelper.Vector3NaN;
        snipePos = MathHelper.Vector3NaN;
        snipeMoveTimer = 0f;
    }

    Vector3 peekPos = MathHelper.Vector3NaN;
    Vector3 snipePos = MathHelper.Vector3NaN;
    float snipeMoveTimer = 0f;

    void Snipe()
    {
        if (!ThinkThisFrame) return;

        if (TargetData.IsValid)
        {
            //aim at target
            if (TargetData.TimeSinceContact < aiData.searchTime.value)
            {
                AimAtTarget();

                snipeMoveTimer -= ThinkTime;
                if (snipeMoveTimer <= 0f)
                {
                    snipePos = GetSnipePos();
                    // Repositioning time rises as hull drops. With thinkTime 1 and half hull it is
                    // 15 * 1.5 = 22.5 seconds, varied by up to 50%.
                    snipeMoveTimer = (3f + aiData.thinkTime.value * 12f) * (2f - Ship.HullPercent) * RndHelper.Mod(0.5f);
                }
            }

            //Is target visible
            if (TargetData.IsVisible)
            {
                if (aiData.flags.preciseAim)
                {
                    if (TargetData.LastAngle < 45f)
                    {
                        FireWeapons();
                    }
                }
                else
                {
                    FireWeapons();
                }
            }
            else if (SuppressiveFire)
            {
                FireWeapons();
            }

            if ((TargetData.IsVisible) || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
            {
                if (TargetData.LastDistance <= aiData.minRange.value)
                {
                    DoDirectMove(-transform.forward, rank: 1);
                    return;
                }
            }

            // Peeking is tried while the target is out of sight at no more than twice the
            // min-to-max range band.
            var peekPosRange = aiData.maxRange.value - aiData.minRange.value;

            if (TargetData.LastDistance > aiData.minRange.value &&
                TargetData.LastDistance < aiData.maxRange.value + peekPosRange &&
                Ship.HullPercent > 0.3f &&
                !TargetData.IsVisible &&
                !TargetData.IsVisibleToTarget &&
                TargetData.TimeSinceContact < aiData.searchTime.value)
            {
                // A peek spot is kept until it no longer has a line of sight to the target.
                if (Extensions.IsNaN(peekPos) || !IsPositionVisibleFrom(TargetData.LastPosition, peekPos))
                {
                    peekPos = GetPeekPos();
                }

                if (!Extensions.IsNaN(peekPos))
                {
                    var localGoal = transform.InverseTransformPoint(peekPos);
                    // Each axis is only moved on once it is off by more than half a radius, which
                    // prevents jitter around the spot.
                    if (Mathf.Abs(localGoal.z) > Ship.CollisionRadius * 0.5f) //direction is important
                    {
                        if (localGoal.z > 0f)
                        {
                            DoDirectMove(transform.forward, rank: 1);
                        }
                        else
                        {
                            DoDirectMove(-transform.forward, rank: 1);
                        }
                    }

                    if (Mathf.Abs(localGoal.x) > Ship.CollisionRadius * 0.5f) //direction is important
                    {
                        if (localGoal.x > 0f)
                        {
                            DoDirectMove(transform.right, rank: 1);
                        }
                        else
                        {
                            DoDirectMove(-transform.right, rank: 1);
                        }
                    }

                    return;
                }
            }

            if (!Extensions.IsNaN(snipePos))
            {
                float sqrNearStop = Ship.CollisionRadius * Ship.CollisionRadius;
                var dist = transform.position - snipePos;

                if (dist.sqrMagnitude > sqrNearStop)
                {
                    MoveTo(snipePos, MovementStyle.Free);
                }
            }
        }
    }

    Vector3 GetSnipePos()
    {
        var myNode = Ship.Agent.NearestNode;
        int myConnectionCount = GetConnectionCount(myNode);

        graphBuffer.Clear();
        myNode.GetConnections((GraphNode n) =>
        {
            n.GetConnections((GraphNode neighbour) =>
            {
                if (!graphBuffer.Contains(neighbour)) graphBuffer.Add(neighbour);
            });
        });

        snipeTable.Clear();
        foreach (var node in graphBuffer)
        {
            // Only nodes with at least as many graph connections as the ship's own node are kept,
            // and each is weighted by 1/connections. A node with 4 links is drawn twice as often
            // as one with 8.
            int localCount = GetConnectionCount(node);
            if (localCount >= myConnectionCount)
            {
                snipeTable.AddItem(node, 1.0f / localCount);
            }
        }

        if (snipeTable.Count > 0)
        {
            return (Vector3)snipeTable.GetRandomElement().position;
        }

        return transform.position;
    }

    int GetConnectionCount(GraphNode n)
    {
        var connectionCount = 0;
        n.GetConnections((GraphNode h) =>
        {
            connectionCount++;
        });

        return connectionCount;
    }

    static List<GraphNode> graphBuffer = new List<GraphNode>(64);
    WeightedList<GraphNode> snipeTable = new WeightedList<GraphNode>();

    Vector3 GetPeekPos()
    {
        var localTargetPos = transform.InverseTransformPoint(TargetData.LastPosition);
        var peekPos = MathHelper.Vector3NaN;

        var left = Quaternion.Euler(0f, 45f, 0f) * transform.forward;
        var right = Quaternion.Euler(0f, -45f, 0f) * transform.forward;

        //Prioritize peek direction towards target
        if (localTargetPos.x > 0f)
        {
            if (PeekCast(transform.right, out peekPos)) return peekPos;
            if (PeekCast(left, out peekPos)) return peekPos;
            if (PeekCast(-transform.right, out peekPos)) return peekPos;
            if (PeekCast(right, out peekPos)) return peekPos;
        }
        else
        {
            if (PeekCast(-transform.right, out peekPos)) return peekPos;
            if (PeekCast(right, out peekPos)) return peekPos;
            if (PeekCast(transform.right, out peekPos)) return peekPos;
            if (PeekCast(left, out peekPos)) return peekPos;
        }

        //Didn't find a spot

        return peekPos;
    }

    bool PeekCast(UnityEngine.Vector3 dir, out UnityEngine.Vector3 pos)
    {
        var mask = 66334;
        var range = aiData.maxRange.value - aiData.minRange.value;
        var extraRange = range + Ship.CollisionRadius;

        var checkPoints = 3;

        RaycastHit hit;
        var hitRange = extraRange;
        if (Physics.Raycast(transform.position, dir, out hit, extraRange, mask))
        {
            hitRange = hit.distance;
        }

        for (int i = 0; i < checkPoints; i++)
        {
            // Three evenly spaced samples along the clear part of the ray, each pulled back one
            // radius. A 12-unit hit with radius 1 samples 3, 7 and 11.
            var offsetRange = (hitRange * (i + 1)) / checkPoints - Ship.CollisionRadius;
            var localPos = transform.position + dir * offsetRange;
            // A negative offset means the wall is closer than the ship's radius, so further
            // samples are skipped.
            if (offsetRange < 0f) break;

            if (IsPositionVisibleFrom(TargetData.LastPosition, localPos))
            {
                pos = localPos;
                return true;
            }
        }

        pos = MathHelper.Vector3NaN;
        return false;
    }

    //SENTRY
    void SetSentry()
    {
        AIMode = AIModes.Sentry;
        aiModeTimer = 0.0f;
    }

    void Sentry()
    {
        if (!ThinkThisFrame) return;

        if (TargetData.IsValid)
        {
            //aim at target
            if (TargetData.TimeSinceContact <= aiData.searchTime.value)
            {
                AimAtTarget();
            }

            //Is target visible
            if (TargetData.IsVisible)
            {
                FireWeapons();
            }
            else if (SuppressiveFire)
            {
                FireWeapons();
            }
        }
    }

    //PROWL behavior
    void SetProwl()
    {
        AIMode = AIModes.Prowl;
        aiModeTimer = aiData.ModeTime * 2.0f;
        prowlNode = null;
    }

    EnemyPoint prowlNode = null;

    void Prowl()
    {
        if (!ThinkThisFrame) return;

        if (TargetData.IsValid && TargetData.TimeSinceContact < aiData.searchTime.value && 
            aiData.flags.minelayer && Ship.NearbyMines.Count < 2)
        {
            FireWeapons();
        }

        if (!prowlNode)
        {
            roomBuffer.Clear();
            foreach (var rc in Ship.Room.connections)
            {
                if (Ship.Room.IsReachable(rc.Key))
                {
                    roomBuffer.Add(rc.Key);
                }
            }

            if (roomBuffer.Count > 0)
            {
                var room = roomBuffer.GetRandomElement();
                prowlNode = room.roamPath.GetRandomElement();
            }
            else
            {
                prowlNode = Ship.Room.roamPath.GetRandomElement();
            }
        }

        // prowlNode must be set by this point. This relies on roamPath being non-empty.
        if (IsAtPoint(prowlNode))
        {
            prowlNode = null;
        }
        else
        {
            MoveTo(prowlNode.transform.position);
        }
    }

    //PATROL (path through enemy area)
    public void SetPatrol()
    {
        AIMode = AIModes.Patrol;
        aiModeTimer = aiData.ModeTime * 2.0f;
        ResetPatrol();
    }

    void ResetPatrol()
    {
        patrolPoint = MathHelper.Vector3NaN;
    }

    Vector3 patrolPoint = MathHelper.Vector3NaN;
    static WeightedList<GraphNode> patrolTable = new WeightedList<GraphNode>();

    void Patrol()
    {
        if (!ThinkThisFrame) return;

        if (TargetData.IsValid && TargetData.TimeSinceContact < aiData.searchTime.value &&
            aiData.flags.minelayer && Ship.NearbyMines.Count < 2)
        {
            FireWeapons();
        }

        if (Extensions.IsNaN(patrolPoint))
        {
            patrolPoint = GetPatrolPoint();
        }

        if (!Extensions.IsNaN(patrolPoint))
        {
            var dist = (transform.position - patrolPoint).sqrMagnitude;
            // Squared distance, so arrival means within 1 unit.
            if (dist <= 1.0f)
            {
                patrolPoint = GetPatrolPoint();
            }
            else
            {
                MoveTo(patrolPoint);
            }
        }
        else
        {
            //Fallback to using enemy points
            patrolPoint = Ship.Room.roamPath.GetRandomElement().transform.position;
            MoveTo(patrolPoint);
        }
    }

    Vector3 GetPatrolPoint()
    {
        var myNode = Ship.Agent.NearestNode;

        patrolTable.Clear();
        myNode.GetConnections((GraphNode n) =>
        {
            if (!patrolTable.ContainsItem(n))
            {
                var targetVec = ((Vector3)n.position - transform.position).normalized;
                var dot = Vector3.Dot(transform.forward, targetVec);
                    
                // Maps the dot product from [-1, 1] to [0.5, 1.5] so the weight below never
                // divides by zero.
                dot = dot / 2.0f + 1.0f;

                // Weight is (1/dot)^4. A node straight ahead (1.5) weighs about 0.2, while one
                // straight behind (0.5) weighs 16, about 81 times more.
                var dotWeight = Mathf.Pow(1.0f / dot, 4.0f);
                    
                patrolTable.AddItem(n, dotWeight);
            }
        });

        if (patrolTable.Count > 0)
        {
            return (Vector3)patrolTable.GetRandomElement().position;
        }
        else
        {
            return MathHelper.Vector3NaN;
        }
    }

    //ROAM AI (patrol a few roam nodes)
    void SetRoam()
    {
        AIMode = AIModes.Roam;
        aiModeTimer = aiData.ModeTime;
        roamPoint = null;
    }

    EnemyPoint roamPoint = null;

    void Roam()
    {
        if (!ThinkThisFrame) return;

        if (EscortTarget)
        {
            var escortDist = Vector3.Distance(transform.position, EscortTarget.transform.position);
            bool toFar = escortDist > EscortMaxDist;

            if (toFar)
            {
                SetEscort();
            }
            return;
        }

        if (TargetData.IsValid)
        {
            if (TargetData.IsVisible || TargetData.IsAudible)
            {
                SelectMode();
                return;
            }
        }

        if (!roamPoint)
        {
            roamPoint = GetNearestRoamNode();
        }
        else if (IsAtPoint(roamPoint))
        {
            // Roam points form a chain through Next.
            roamPoint = roamPoint.Next;
        }

        MoveTo(roamPoint.transform.position);
    }

    EnemyPoint GetNearestRoamNode()
    {
        EnemyPoint nearest = null;
        var nearestDist = float.MaxValue;

        foreach (var p in Ship.Room.roamPath)
        {
            float sDist = (transform.position - p.transform.position).sqrMagnitude;
            
            if (sDist <= nearestDist)
            {
                nearestDist = sDist;
                nearest = p;
            }
        }

        return nearest;
    }

    void MoveToEnemyPoint()
    {
        if (!ThinkThisFrame || !enemyPoint) return;

        var dist = (transform.position - enemyPoint.transform.position).sqrMagnitude;

        if (dist <= 1.0f)
        {
            enemyPoint = enemyPoint.Next;
        }
        else
        {
            MoveTo(enemyPoint.transform.position);
        }
    }

    //SURRENDER BEHAVIOR
    bool SurrenderThisFrame => Ship.HullPercent < 0.15f && LastHealthPercent >= 0.15f;

    void SetSurrender()
    {
        AIMode = AIModes.Surrender;
        aiModeTimer = 0.0f;

        ResetFiring();
    }

    void Surrender()
    {
        if (!ThinkThisFrame) return;

        if (!enemyPoint)
        {
            enemyPoint = GetSurrenderPoint();
        }

        if (enemyPoint)
        {
            MoveTo(enemyPoint.transform.position);
            if (IsAtPoint(enemyPoint)) enemyPoint = null;
        }
    }

    static List<EnemyPoint> surrender = new List<EnemyPoint>();

    EnemyPoint GetSurrenderPoint()
    {
        EnemyPoint[] points = Ship.Room.roamPath;

        if (TargetData.IsValid)
        {
            surrender.Clear();

            float surrenderWeight = float.MinValue;
            EnemyPoint surrenderPoint = null;
            foreach (var p in points)
            {
                var localWeight = GetSurrenderWeight(p.transform.position);
                if (localWeight > surrenderWeight)
                {
                    surrenderWeight = localWeight;
                    surrenderPoint = p;
                }
            }

            return surrenderPoint;
        }
        else
        {
            return points.GetRandomElement();
        }
    }

    float GetSurrenderWeight(Vector3 pos)
    {
        var weight = 0f;

        var toTarget = TargetData.LastPosition - transform.position;
        var toPos = pos - transform.position;
        var angle = Vector3.Dot(toPos.normalized, toTarget.normalized);

        if (angle <= 0f)
	    { //target is in front of position (don't want to run into them)
            // A point lying away from the target adds up to 20 to the weight. A point exactly
            // opposite the target adds 20.
            weight += -angle * 20f;
	    }

	    var distToTarget = Vector3.Distance(TargetData.LastPosition, transform.position);
	    weight += distToTarget;

	    var distToPos = Vector3.Distance(transform.position, pos);
        if (distToPos > 4f)
        {
    	    // The score is divided by the travel distance. Far-off points must be much better to
    	    // win.
    	    weight /= distToPos;
        }
        else
        {
            weight = 0f;
        }

        return weight;
    }

    //RETREAT BEHAVIOR
    void SetRetreat()
    {
        AIMode = AIModes.Retreat;
        aiModeTimer = aiData.ModeTime;
        enemyPoint = null;
        teleport = null;
    }

    void Retreat()
    {
        if (!ThinkThisFrame) return;

        if (!TargetData.IsValid)
        {
            SelectMode();
            return;
        }

        if (!teleport && aiData.flags.weaponKnowledge)
        {
            //Check nearby teleport
            var sqrNearDist = 16f + Ship.CollisionRadius;
            var nearestDist = float.MaxValue;

            foreach (var t in Ship.Room.teleports)
            {
                if (t.Value.IsActive)
                {
                    var dist = (transform.position - t.Value.transform.position).sqrMagnitude;
                    if (dist < sqrNearDist && dist < nearestDist)
                    {
                        nearestDist = dist;
                        teleport = t.Value;
                    }
                }
            }
        }

        var retreatPos = MathHelper.Vector3NaN;

        if (teleport)
        {
            retreatPos = teleport.transform.position;
        }
        else
        {
            if (!enemyPoint)
            {
                enemyPoint = GetSurrenderPoint();
            }

            // enemyPoint must be non-null here, which relies on the room having roam points.
            retreatPos = enemyPoint.transform.position;


            if (IsAtPoint(enemyPoint))
            {
                SelectMode();
            }
        }

        if (!Extensions.IsNaN(retreatPos))
        {
            if (aiData.flags.afterburn)
            {
                var toRetreat = retreatPos - transform.position;
                var sqrDst = toRetreat.sqrMagnitude;
                var sqrDir = 12f * 12f;

                // The aircraft-style burn is only used for targets more than 12 units away.
                if (sqrDst >= sqrDir)
                {
                    var angle = Vector3.Angle(toRetreat, transform.forward);
                    if (TargetData.IsVisible || TargetData.IsVisibleToTarget)
                    {
                        var hp = TargetData.Ship.HullPercent / Ship.HullPercent;
                        var ba = 180f;

                        // While the target is in view, the ship runs nose-first only when the
                        // target has at least twice its hull fraction.
                        if (hp >= 2f && angle <= ba)
                        {
                            MoveTo(retreatPos, MovementStyle.Aircraft);
                            return;
                        }
                    }
                    else
                    {
                        var ra = 60f;
                        if (angle <= ra)
                        {
                            MoveTo(retreatPos, MovementStyle.Aircraft);
                            return;
                        }
                    }
                }
            }

            MoveTo(retreatPos, MovementStyle.Free);
        }

        if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
        {
            if (!aiData.flags.melee || TargetData.LastDistance <= Ship.CollisionRadius + 4f)
            {
                AimAtTarget();
                FireWeapons();
            }
        }
    }

    //FLANK MODE
    void SetFlank()
    {
        AIMode = AIModes.Flank;
    }

    void Flank()
    {
        if (!ThinkThisFrame) return;

        if (!TargetData.IsValid || TargetData.TimeSinceContact > aiData.searchTime.value)
        {
            SelectMode();
            return;
        }

        var localPos = TargetData.Transform.InverseTransformPoint(transform.position);
        var flankDir = Vector3.zero;

        // More than three radii behind the target the ship keeps to the rear. Otherwise it goes to
        // the side it is already on.
        if (localPos.z < -Ship.CollisionRadius * 3f)
        {
            flankDir = -TargetData.Transform.forward;
        }
        else if (localPos.x > 0f)
        {
            flankDir = TargetData.Transform.right;
        }
        else if (localPos.x < 0f)
        {
            flankDir = -TargetData.Transform.right;
        }

        var flankPos = TargetData.LastPosition + flankDir * aiData.minRange.value;

        RaycastHit hit;
        // The flank spot is pulled back one radius in front of any wall between it and the target.
        if (Physics.Raycast(TargetData.LastPosition, flankDir, out hit, aiData.minRange.value, 65822))
        {
            flankPos = hit.point - flankDir * Ship.CollisionRadius;
        }

        MoveTo(flankPos);

        if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
        {
            AimAtTarget();
            FireWeapons();
        }
    }

    //CIRCLE MODE
    void SetCircle()
    {
        AIMode = AIModes.Circle;
    }

    void Circle()
    {
        if (!ThinkThisFrame) return;

        if (!TargetData.IsValid || !TargetData.IsVisibleToTarget || TargetData.TimeSinceContact > aiData.searchTime.value)
        {
            SelectMode();
            return;
        }

        if (TargetData.IsAimingAtMe)
        {
            var dir = (movementRestrictions & RestrictionFlags.Forward) != 0 ? -transform.forward : transform.forward;

            // Weaving slows with distance. At 30 units angMod is 0.5, and below 15 units it is
            // capped at 1.
            var angMod = Mathf.Clamp(15f / TargetData.LastDistance, 0.1f, 1f);
            // Adding Ship.ID puts allied circlers out of phase.
            var ang = Mathf.Sin(Time.time * angMod + Ship.ID * angMod) * 30f;
            dir = Quaternion.Euler(0f, ang, 0f) * dir;

            Rotate(new AIMovementPacket(dir));

            DoDirectMove(transform.forward, rank: 1);

            if (aiData.flags.melee && TargetData.LastDistance <= Ship.CollisionRadius + 4f)
            {
                FireWeapons();
            }
        }
        else
        {
            AimAtTarget();
            FireWeapons();
            MoveTo(TargetData.LastPosition);
        }
    }

    //MINE REACTIONS
    void ReactToMines()
    {
        if (!ThinkThisFrame || FormationLeader || 
            (!aiData.flags.ramMines && !aiData.flags.attackMines) ||
            AIMode == AIModes.RamMine || AIMode == AIModes.AttackMine)
        {
            return;
        }

        foreach (var proj in Ship.NearbyMines)
        {
            if (proj.Team != Ship.Team)
            {
                if (IsPositionVisible(proj.transform.position))
                {
                    // With both flags set, attacking replaces ramming, since the mode set last
                    // wins.
                    if (aiData.flags.ramMines) SetRamMine(proj.ID);
                    if (aiData.flags.attackMines) SetAttackMine(proj.ID);
                }
            }
        }
    }

    void DodgeMines()
    {
        if (!aiData.flags.dodgeMine || dodgeTimer > 0f || Ship.NearbyMines.Count == 0 || !ThinkThisFrame || FormationLeader) return;

        var weaponKnowledge = aiData.flags.weaponKnowledge;
        foreach (var mine in Ship.NearbyMines)
        {
            if (mine.Team != Ship.Team || mine.IsExpiring)
            {
                var shouldDodge = false;

                if (weaponKnowledge && mine.IsExpiring)
                {
                    shouldDodge = true;
                }
                else
                {
                    // The cone narrows with DodgeSkill, so damaged ships or ships close to their
                    // target notice fewer mines.
                    if (IsPositionInFOV(mine.transform.position, FieldOfView * DodgeSkill))
                    {
                        if (IsPositionVisible(mine.transform.position))
                        {
                            shouldDodge = true;
                        }
                    }
                }

                if (shouldDodge)
                {
                    DodgeArea(mine.transform.position);
                    pathingAvoidMinesTimer = UnityEngine.Random.Range(aiData.searchTime.value, aiData.searchTime.value * 2f);
                    // Clears one tag bit so paths avoid it until pathingAvoidMinesTimer restores
                    // it.
                    Ship.Seeker.traversableTags &= ~(1 << 4);
                }
            }
        }
    }

    void SetRamMine(int mineId)
    {
        ProjectileTarget = mineId;
        AIMode = AIModes.RamMine;
    }

    void RamMine()
    {
        if (!ThinkThisFrame) return;

        Projectile proj = Entity.Get(ProjectileTarget) as Projectile;
        if (!proj)
        {
            SelectMode();
            return;
        }

        MoveTo(proj.transform.position);
    }

    void SetAttackMine(int mineId)
    {
        ProjectileTarget = mineId;
        AIMode = AIModes.AttackMine;
    }

    void AttackMine()
    {
        if (!ThinkThisFrame) return;

        Projectile proj = Entity.Get(ProjectileTarget) as Projectile;
        if (!proj)
        {
            SelectMode();
            return;
        }

        var dist = Vector3.Distance(transform.position, proj.transform.position);
        if (aiData.flags.weaponKnowledge && TargetData.IsValid && TargetData.TimeSinceContact < 3.0f && TargetData.LastDistance < dist)
        {
            SelectMode(); //target is closer, select a mode towards them
            return;
        }

        if (dist > aiData.maxRange.value)
        {
            MoveTo(proj.transform.position);
        }
        else
        {
            LookAt(proj.transform.position);
        }

        if (IsPositionVisible(proj.transform.position))
        {
            if (dist < aiData.minRange.value)
            {
                DoDirectMove(-transform.forward, rank: 1);
            }

            float angle = Vector3.Angle(transform.forward, proj.transform.position - transform.position);
            
            int maxAngle = aiData.flags.preciseAim ? 15 : 30;
            
            if (angle <= maxAngle)
            {
                FireWeapons();
            }
        }
    }

    //OBSTACLE CLEARING
    void SetClearObstacle(Vector3 hitPoint, Vector3 hitNormal)
    {
        // Clearing is rate-limited to once per 2 seconds and disabled during the first second
        // after spawning.
        if (Time.time - lastObstacleClearTime < 2f || Time.time - SpawnTime < 1f) return;

        AIMode = AIModes.ClearObstacle;
        aiModeTimer = UnityEngine.Random.Range(0.2f, 0.3f);

        var localPoint = transform.InverseTransformPoint(hitPoint);

        Vector3 newDir;
        var range = Ship.CollisionRadius * 2f;

        //pick angles to try
        for (int i = 0; i < 4; i++)
        {
            float angle = 0f;

            // The ship turns away from the side that was hit first, then tries the other side,
            // then reverse, then straight ahead.
            if (localPoint.x < 0)
            {
                if (i == 0) angle = 90f;
                if (i == 1) angle = -90f;
            }
            else
            {
                if (i == 0) angle = -90f;
                if (i == 1) angle = 90f;
            }

            if (i == 2) angle = 180f;
            if (i == 3) angle = 0f;

            newDir = Quaternion.Euler(0f, angle, 0f) * transform.forward;
            if (!Physics.Raycast(transform.position, newDir, range, 66334))
            {
                obstacleClearDir = newDir;
                // Adds up to 0.75 seconds to the stamp, which lengthens the cooldown by a random
                // amount.
                lastObstacleClearTime = Time.time + UnityEngine.Random.Range(0f, 0.75f);
                return;
            }
        }

        //Default back to previous state
        SelectMode();
    }

    void ClearObstacle()
    {
        if (!ThinkThisFrame) return;

        if (!Physics.Raycast(transform.position, obstacleClearDir, Ship.CollisionRadius * 1.5f, 65822))
        {
            DoDirectMove(obstacleClearDir, rank: 1);
        }
        else
        {
            SelectMode();
        }

        if (TargetData.IsValid)
        {
            if (TargetData.IsVisible || (TargetData.IsAudible && TargetData.IsVisibleToTarget))
            {
                AimAtTarget();
                FireWeapons();
            }
        }
    }

    //DODGE AREAS
    Vector3 dodgeDir;
    float dodgeTimer;
    float dodgeCooldownTimer;

    void DodgeWeapons()
    {
        if (!ThinkThisFrame || FormationLeader) return;
        if (!TargetData.IsValid || !TargetData.IsVisible) return;

        if (TargetData.LastPrimaryFire.LastFireTime >= LastThinkTime && CanDodgeWeaponFire(TargetData.LastPrimaryFire))
        {
            for (int i = 0; i < TargetData.LastPrimaryFire.FireDirections.Count; i++)
            {
                Vector3 fireDir = TargetData.LastPrimaryFire.FireDirections[i];
                if (CanWeaponHitMe(TargetData.LastPosition, fireDir, TargetData.LastPrimaryFire))
                {
                    DodgeAttack(fireDir);
                }
            }
        }

        if (TargetData.LastSecondaryFire.LastFireTime >= LastThinkTime && CanDodgeWeaponFire(TargetData.LastSecondaryFire))
        {
            for (int i = 0; i < TargetData.LastSecondaryFire.FireDirections.Count; i++)
            {
                Vector3 fireDir = TargetData.LastSecondaryFire.FireDirections[i];
                if (CanWeaponHitMe(TargetData.LastPosition, fireDir, TargetData.LastSecondaryFire))
                {
                    DodgeAttack(fireDir);
                }
            }
        }

        if (TargetData.LastTurretFire.LastFireTime >= LastThinkTime && CanDodgeWeaponFire(TargetData.LastTurretFire))
        {
            for (int i = 0; i < TargetData.LastTurretFire.FireDirections.Count; i++)
            {
                Vector3 fireDir = TargetData.LastTurretFire.FireDirections[i];
                if (CanWeaponHitMe(TargetData.LastPosition, fireDir, TargetData.LastTurretFire))
                {
                    DodgeAttack(fireDir);
                }
            }
        }

        // Uses a strict comparison, unlike the other weapon slots.
        if (TargetData.LastOrbitorFire.LastFireTime > LastThinkTime && CanDodgeWeaponFire(TargetData.LastOrbitorFire))
        {
            for (int i = 0; i < TargetData.LastOrbitorFire.FireDirections.Count; i++)
            {
                Vector3 fireDir = TargetData.LastOrbitorFire.FireDirections[i];
                if (CanWeaponHitMe(TargetData.LastPosition, fireDir, TargetData.LastOrbitorFire))
                {
                    DodgeAttack(fireDir);
                }
            }
        }
    }

    bool CanWeaponHitMe(Vector3 firePos, Vector3 fireDir, WeaponFire weaponFire)
    {
        return CanWeaponHitMe(firePos, fireDir, weaponFire.DodgeSize, weaponFire.Radius, weaponFire.MaxRange);
    }

    bool CanWeaponHitMe(Vector3 firePos, Vector3 fireDir, float dodgeSize, float radius, float range)
    {
        float maxAngle = 10;

        float dist = Vector3.Distance(transform.position, firePos);
        // The accepted cone narrows with distance. At 12 units it is 20 degrees, at 48 units 5
        // degrees, which the clamp raises to 10, and at 2 units 120 degrees, which the clamp caps
        // at 90.
        maxAngle *= 24 / dist;
        if (aiData.flags.weaponKnowledge)
        {
            maxAngle += dodgeSize;
        }

        maxAngle = Mathf.Clamp(maxAngle, 10, 90);

        bool isAimed = Vector3.Angle(transform.position - firePos, fireDir) <= maxAngle;

        if (aiData.flags.weaponKnowledge)
        {
            if (isAimed) //do a distance check if aimed
            {
                float maxDist = Ship.CollisionRadius;
                maxDist += radius;
                // With weapon knowledge, an aimed shot counts only if the shooter is within the
                // weapon's range plus its radius plus this ship's radius.
                maxDist += range;

                if (dist > maxDist)
                {
                    return false; //fire is too far off and misses
                }
            }
        }

        return isAimed;
    }

    void DodgeTargeting()
    {
        if (!ThinkThisFrame || dodgeTimer > 0f || dodgeCooldownTimer > 0f || FormationLeader) return;

        // Only events newer than the previous think are reacted to.
        if (Ship.LastTargetingEvent.LastFireTime >= LastThinkTime)
        {
            foreach (var dir in Ship.LastTargetingEvent.FireDirections)
            {
                if (CanDodgeWeaponFire(Ship.LastTargetingEvent) && IsPositionInFOV(Ship.LastTargetingEvent.Position))
                {
                    if (CanWeaponHitMe(Ship.LastTargetingEvent.Position, dir, Ship.LastTargetingEvent))
                    {
                        DodgeTargeting(dir, Ship.LastTargetingEvent.Position);
                    }
                }
            }
        }
    }

    bool CanDodgeWeaponFire(WeaponFire e)
    {
        if ((e.WeaponClass == WeaponClass.Primary && aiData.flags.dodgePrimary) ||
            (e.WeaponClass == WeaponClass.Secondary && aiData.flags.dodgeSecondary))
        {
            // Even allowed dodges happen only with probability DodgeSkill.
            if (RndHelper.Bool(DodgeSkill)) return true;
        }

        return false;
    }

    void DodgeHomingProjectiles()
    {
        if (dodgeTimer > 0f || Ship.IncomingHomingProjectiles.Count == 0 || !ThinkThisFrame || FormationLeader) return;

        Projectile closestProjectile = null;
        float projDist = float.MaxValue;
        foreach (var projId in Ship.IncomingHomingProjectiles)
        {
            if (aiData.flags.dodgeHoming && RndHelper.Bool(DodgeSkill))
            {
                var p = Entity.Get(projId) as Projectile;
                if (p)
                {
                    var pd = (transform.position - p.transform.position).sqrMagnitude;
                    if (pd < projDist)
                    {
                        projDist = pd;
                        closestProjectile = p;
                    }
                }
            }
        }

        if (closestProjectile)
        {
            DodgeTargeting(closestProjectile.transform.forward, closestProjectile.transform.position);

            if (aiData.flags.weaponKnowledge)
            {
                // With weapon knowledge the ship turns to face a homing missile only when low on
                // hull or when the missile is closer than its target.
                if (Ship.HullPercent <= 0.3f || projDist < TargetData.LastDistance * TargetData.LastDistance)
                {
                    LookAt(closestProjectile.transform.position, rank: 2);
                }
            }
            else
            {
                LookAt(closestProjectile.transform.position, rank: 2);
            }
        }
    }

    void DodgeDangerProjectiles()
    {
        if (dodgeTimer > 0f || !ThinkThisFrame || FormationLeader || !aiData.flags.weaponKnowledge) return;

        Projectile closestProjectile = null;
        float projDist = float.MaxValue;
        foreach (var projId in Ship.IncomingDangerProjectiles)
        {
            if (RndHelper.Bool(DodgeSkill))
            {
                var p = Entity.Get(projId) as Projectile;
                if (p)
                {
                    var angle = Vector3.Angle(transform.forward, p.transform.position - transform.position);
                    if (angle <= FieldOfView)
                    {
                        var pd = (transform.position - p.transform.position).sqrMagnitude;
                        // 144 is a squared distance, so only projectiles within 12 units are
                        // dodged.
                        var ignore = 144f;
                        if (pd <= ignore && pd < projDist)
                        {
                            projDist = pd;
                            closestProjectile = p;
                        }
                    }
                }
            }
        }

        if (closestProjectile)
        {
            DodgeArea(closestProjectile.transform.position);
        }
    }

    void DodgeDanger()
    {
        if (!aiData.flags.dodgeMine || dodgeTimer > 0f || dodgeCooldownTimer > 0f || !ThinkThisFrame || FormationLeader) return;

        // The search sphere shrinks with DodgeSkill. A full-skill ship with radius 2 checks 10
        // units.
        var overlapRadius = (Ship.CollisionRadius + 8f) * DodgeSkill;

        int count = Physics.OverlapSphereNonAlloc(transform.position, overlapRadius, PhysicsHelper.cBuffers[0], 2048);
        for (int i = 0; i < count; i++)
        {
            var area = PhysicsHelper.cBuffers[0][i] as SphereCollider;

            var sqrDist = (transform.position - area.transform.position).sqrMagnitude;
            var maxRadius = area.radius * area.radius;
            // The ship dodges if it is inside the area, or the area is anywhere in its view.
            if (sqrDist <= maxRadius || IsPositionInFOV(area.transform.position))
            {
                DodgeArea(area.transform.position);
                pathingAvoidDangerTimer = UnityEngine.Random.Range(aiData.searchTime.value, aiData.searchTime.value * 2f);
                Ship.Seeker.traversableTags &= ~(1 << 3);
            }
        }
    }

    void DodgeAttack(Vector3 attackDir)
    {
        //dodge the attack
        Vector3 dodgeDirection = Vector3.zero;
        if (TargetData.IsValid)
        {
            Vector3 targetDir = TargetData.LastPosition - transform.position;
            float angle = MathHelper.SignedAngle(transform.forward, targetDir);
            // The ship sidesteps away from the side the target is on, or toward it when a wall
            // blocks that side.
            if (angle < 0f)
            {
                if ((movementRestrictions & RestrictionFlags.Right) != 0)
                {
                    dodgeDirection = -transform.right;
                }
                else
                    dodgeDirection = transform.right;
            }
            if (angle > 0f)
            {
                if ((movementRestrictions & RestrictionFlags.Left) != 0)
                {
                    dodgeDirection = transform.right;
                }
                else
                    dodgeDirection = -transform.right;
            }
        }

        if (aiData.flags.afterburn && aiData.flags.weaponKnowledge && (movementRestrictions & RestrictionFlags.Forward) == 0)
        {
            float angle = Vector3.Angle(transform.forward, attackDir);
            // The burn is used against shots from the side. At full hull the window is 75 to 105
            // degrees, and at zero hull 37.5 to 142.5.
            float minAngle = 75f * (1f + Ship.HullPercent) * 0.5f;
            float maxAngle = 180f - minAngle;
            if (angle >= minAngle && angle <= maxAngle)
            {
                Afterburn();
            }
        }

        if (dodgeDirection != Vector3.zero)
        {
            dodgeTimer = aiData.DodgeTime;
            dodgeDir = dodgeDirection;
        }
    }

    void DodgeTargeting(Vector3 attackDir, Vector3 attackPos)
    {
        Vector3 dodgeDirection = Vector3.zero;
        float afterburnRange = 24f + Ship.CollisionRadius;
        float deathRange = 12f + Ship.CollisionRadius;

        var dist = Vector3.Distance(transform.position, attackPos);

        // Within 24 units plus radius the ship sidesteps to a random side, and within 12 units
        // plus radius it also moves along its axis away from the shot's path.
        if (dist <= afterburnRange)
        {
            if (RndHelper.Bool())
            {
                if ((movementRestrictions & RestrictionFlags.Right) != 0)
                {
                    dodgeDirection += -transform.right;
                }
                else
                {
                    dodgeDirection += transform.right;
                }
            }
            else
            {
                if ((movementRestrictions & RestrictionFlags.Left) != 0)
                {
                    dodgeDirection += transform.right;
                }
                else
                {
                    dodgeDirection += -transform.right;
                }
            }

            if (dist <= deathRange)
            {
                //do a forward/back dodge
                float forward = Vector3.Dot(transform.forward, attackDir);
                if (forward < 0)
                {
                    dodgeDirection += transform.forward;
                }
                else
                {
                    dodgeDirection -= transform.forward;
                }
            }
        }

        if (TargetData.IsValid && aiData.flags.afterburn && aiData.flags.weaponKnowledge && (movementRestrictions & RestrictionFlags.Forward) == 0)
        {
            var myFwd = Vector3.Dot(transform.forward, attackDir);

            if (myFwd <= 0f && dist <= deathRange)
            {
                Afterburn();
            }
            else if (myFwd >= 0f && TargetData.IsAimingAtMe)
            {
                Afterburn();
            }
        }

        //Dodge the targeting event
        if (dodgeDirection != Vector3.zero)
        {
            dodgeTimer = aiData.DodgeTime;
            dodgeDir = dodgeDirection;
        }
    }

    void DodgeArea(Vector3 areaPos)
    {
        Vector3 localAreaPos = transform.InverseTransformPoint(areaPos);
        
        Vector3 dodgeDirection = Vector3.zero;

        // Each axis moves away from the area unless the side it would move toward is blocked. The
        // result is normalised so diagonals are not faster.
        if (localAreaPos.z > 0f && (movementRestrictions & RestrictionFlags.Back) == 0)
        {
            dodgeDirection += -transform.forward;
        }
        if (localAreaPos.z < 0f && (movementRestrictions & RestrictionFlags.Forward) == 0)
        {
            dodgeDirection += transform.forward;
        }
        if (localAreaPos.x > 0f && (movementRestrictions & RestrictionFlags.Left) == 0)
        {
            dodgeDirection += -transform.right;
        }
        if (localAreaPos.x < 0f && (movementRestrictions & RestrictionFlags.Right) == 0)
        {
            dodgeDirection += transform.right;
        }

        if (aiData.flags.afterburn && aiData.flags.weaponKnowledge && localAreaPos.z < 0f && (movementRestrictions & RestrictionFlags.Forward) == 0)
        {
            Afterburn();
        }

        //Dodge the attack
        if (dodgeDirection != Vector3.zero)
        {
            dodgeDirection.Normalize();
            // Area dodges last twice as long as attack dodges.
            dodgeTimer = aiData.DodgeTime * 2f;
            dodgeDir = dodgeDirection;
        }
    }

    void DoDodge()
    {
        //Dodge the attack
        if (dodgeCooldownTimer > 0f)
        {
            dodgeCooldownTimer -= Time.deltaTime;
        }
        else if (dodgeTimer > 0f)
        {
            Move(new AIMovementPacket(dodgeDir, rank: 4));

            dodgeTimer -= Time.deltaTime;
            if (dodgeTimer <= 0f)
            {
                // After each dodge there is a cooldown of three dodge durations, and
                // DodgeTargeting and DodgeDanger stay inactive during it.
                dodgeCooldownTimer = aiData.DodgeTime * 3f;
            }
        }
    }

    void ReactToOwnWeapons()
    {
        if (!ThinkThisFrame || !TargetData.IsValid || aiData.flags.minelayer) return;

        if (secondaryFired && Ship.Secondary.WeaponData.projectileData)
        {
            //Keep distance

            var projectileType = Ship.Secondary.WeaponData.projectileData.type;
            if (projectileType == ProjectileTypes.Mine || projectileType == ProjectileTypes.Grenade)
            {
                if (RndHelper.Bool(DodgeSkill))
                {
                    // The ship backs away from its own dropped mine or grenade ahead.
                    DodgeArea(transform.position + transform.forward);
                }
                
                if (projectileType == ProjectileTypes.Mine)
                {
                    if (((aiData.flags.weaponKnowledge && TargetData.LastDistance < Ship.CollisionRadius + 4f) || Ship.HullPercent <= 0.3f))
                    {
                        // Close-range knowledgeable ships, or ships at 30% hull or less, resume
                        // primary fire after 0.5 seconds. Others wait 1.5 seconds to open
                        // distance.
                        mineDelayTimer = 0.5f * RndHelper.Mod(0.25f); //don't keep distance
                    }
                    else
                    {
                        mineDelayTimer = 1.5f * RndHelper.Mod(0.25f); //keep distance
                    }
                }
            }
        }
    }

    //BLIND BEHAVIOR
    void ReactToBlind()
    {
        if (!ThinkThisFrame || !Ship.IsBlinded) return;

        if (aiData.flags.weaponKnowledge)
        {
            // Blinded knowledgeable ships back off, while others drive forward.
            DoDirectMove(-transform.forward, rank: 4);
        }
        else
        {
            DoDirectMove(transform.forward, rank: 4);
        }
 
        if (aiData.flags.weaponKnowledge)
        {
            // The look direction sweeps slowly, at a frequency tied to ThinkTime.
            var look = transform.position + Quaternion.Euler(0f, 45f, 0f) * transform.forward * Mathf.Sin(Time.time / ThinkTime * 0.25f);
            LookAt(look, rank: 4);
        }
        else
        {
            var look = transform.position + transform.right * Mathf.Sin(Time.time / ThinkTime * 0.25f);
            LookAt(look, rank: 4);
        }

        if (TargetData.IsValid && TargetData.TimeSinceContact < aiData.searchTime.value)
        {
            FireWeapons();
        }
    }

    //Despawn
    void OnDespawned()
    {
        AIMode = AIModes.Idle;

        aiModeTimer = 0f;
        ThinkTimer = 0.0f;
        LastThinkTime = 0f;
        networkUpdateTimer = 0.0f;

        FriendlyFire = false;
        PrimarySplashDamage = false;
        SecondarySplashDamage = false;
        perlinChargeTarget = 0.0f;
        satelliteLinkTimer = 0.0f;

        provokeTimer = 0f;

        formationLeaderId = -1;
        escortTargetId = -1;

        ResetMovementPackets();

        // TargetData.id = -1 marks no target. Formation leader, escort and projectile ids also use
        // -1 as none.
        TargetData.id = -1;

        DamageTaken = 0f;
        LastHealthPercent = 0f;
        ProjectileTarget = -1;
        TargetData.id = -1;

        enemyPoint = null;
        dodgeTimer = 0f;
        dodgeCooldownTimer = 0f;

        roamPoint = null;

        lastObstacleClearTime = 0f;

        movementRestrictions = RestrictionFlags.None;
        movementRestrictionClearTimer = 0f;

        afterburnPacket = 0f;

        ResetFiring();
        ResetSnipe();
        ResetPatrol();
    }

    private float movementRestrictionClearDelay = 0.5f;
    Vector3 obstacleClearDir = default(Vector3);
    float lastObstacleClearTime = 0.0f;
    float movementRestrictionClearTimer = 0f;
    RestrictionFlags movementRestrictions = RestrictionFlags.None;
    float pathingAvoidMinesTimer;
    float pathingAvoidDangerTimer;

    void RestrictMovement(Collision c)
    {
        // Restrictions last 0.5 to 1 second after the last hit.
        movementRestrictionClearTimer = movementRestrictionClearDelay * UnityEngine.Random.Range(1f, 2f);

        //determine points
        //convert to local
        //determine which restrictions to apply based on collision pos

        var localPoint = c.contacts[0].point - transform.position;
        localPoint = transform.InverseTransformDirection(localPoint);

        // A contact counts for an axis only if it lies beyond this small margin from the centre,
        // so contacts dead ahead do not also block sideways moves.
        var minDist = (Ship.MoveSpeed / Ship.MoveDecell) / 5000f;

        if (localPoint.x < -minDist)
        {
            movementRestrictions |= RestrictionFlags.Left;
        }
        if (localPoint.x > minDist)
        {
            movementRestrictions |= RestrictionFlags.Right;
        }
        if (localPoint.z < -minDist)
        {
            movementRestrictions |= RestrictionFlags.Back;
        }
        if (localPoint.z > minDist)
        {
            movementRestrictions |= RestrictionFlags.Forward;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!enabled) return;

        if (collision.collider.gameObject.layer == LayerHelper.ship)
        {
            var s = collision.collider.GetComponent<Ship>();
            if (s.Team != Ship.Team)
            {
                if (s.ShipClass == ShipClasses.Player || s.AI)
                {
                    Anger(10f, s.ID);
                }
            }
        }

        // Kamikaze ships ignore collisions in their first 2 seconds of life so they do not blow up
        // on spawn contacts.
        if (aiData.flags.kamikazi && Ship.Lifetime > 2f)
        {
            var layer = collision.gameObject.layer;
            if (((1 << layer) & 512) != 0)
            {
                var s = collision.collider.GetComponent<Ship>();
                if (s.Team != Ship.Team)
                {
                    Ship.KillSelf();
                }
            }
            else if (layer == LayerHelper.projectile && !aiData.flags.weaponKnowledge)
            {
                var p = collision.collider.GetComponent<Projectile>();
                if (p.Team != Ship.Team)
                {
                    Ship.KillSelf();
                }
            }
        }

        //Walls and such
        var combined = 65822;
        if (((1 << collision.gameObject.layer) & combined) != 0)
        {
            RestrictMovement(collision);
        }
        else if (collision.gameObject.layer == LayerHelper.ship)
        {
            var ship = collision.gameObject.GetComponent<Ship>();
            // Bumping a non-AI ship, or an AI ship with a larger radius, restricts movement like a
            // wall.
            if (!ship.AI || ship.CollisionRadius > Ship.CollisionRadius)
            {
                RestrictMovement(collision);
            }
        }

        //Modes that handle obstacles
        if (AIMode == AIModes.Dogfight ||
            AIMode == AIModes.Roam ||
            AIMode == AIModes.Retreat ||
            AIMode == AIModes.Snipe ||
            AIMode == AIModes.Flank)
        {
            var layer = collision.gameObject.layer;
            var mask = 66334;
            if (((1 << layer) & mask) != 0)
            {
                //obstacle
                if (((1 << layer) & 512) != 0)
                {
                    var ship = collision.gameObject.GetComponent<Ship>();
                    if (aiData.flags.weaponKnowledge && ship.AI && ship.AI.aiData.flags.kamikazi)
                    {
                        //need to get away
                        SetClearObstacle(collision.contacts[0].point, collision.contacts[0].normal);
                    }
                    else if ((ship.CollisionRadius < Ship.CollisionRadius) || 
                        (aiData.flags.melee &&
                        (ship.Team != Ship.Team ||                        
                        (TargetData.IsValid && TargetData.TimeSinceContact < aiData.searchTime.value))))
                    {
                        //smaller ship, or a melee ship hitting an enemy or chasing a known target
                    }
                    else
                    {
                        //see if obstacle is in front of us and deal with the situation
                        var localObstacle = transform.InverseTransformPoint(collision.contacts[0].point);
                        if (localObstacle.z >= 0.0f)
                        {
                            SetClearObstacle(collision.contacts[0].point, collision.contacts[0].normal);
                        }
                    }
                }
                else
                {
                    // While the target cannot see this ship, only obstacles at least 60 degrees
                    // inside its heading (dot ≥ 0.5) trigger clearing.
                    if (!TargetData.IsVisibleToTarget)
                    {
                        var fwd = Ship.LastVelocity.normalized;
                        var toObstacle = (collision.contacts[0].point - transform.position).normalized;
                        var dot = Vector3.Dot(fwd, toObstacle);

                        //see if obstacle is in front of us and deal with the situation
                        if (dot >= 0.5f)
                        {
                            SetClearObstacle(collision.contacts[0].point, collision.contacts[0].normal);
                        }
                    }
                    else
                    {
                        SetClearObstacle(collision.contacts[0].point, collision.contacts[0].normal);
                    }
                }
            }
        }
        else if (AIMode == AIModes.Patrol)
        {
            if (((1 << collision.gameObject.layer) & 512) != 0)
            {
                var ship = collision.gameObject.GetComponent<Ship>();
                // Two patrolling ships that bump each other, or a bump into a frozen ship, make
                // this ship pick a new patrol point.
                if ((ship.AI && ship.AI.AIMode == AIModes.Patrol) || ship.FreezePhysics)
                {
                    patrolPoint = GetPatrolPoint();
                }
            }
        }
    }
}
