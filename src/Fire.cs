/*
 * A pooled fire entity that slides along the ground after it spawns, slows down, deals area damage
 * at a fixed interval, and fades out when its randomised lifetime ends. Awake adds all components
 * once per pooled instance, and Create or CreateBurst take it from the entity pool and call Init
 * to apply the settings for that spawn. FixedUpdate drives the timers: while despawnTimer is
 * positive only the fade runs; otherwise it checks the pathfinding grid tag under the fire, deals
 * damage and counts down lifetime. OnDespawned resets the timers and velocity so the instance can
 * be reused.
 */
using UnityEngine;
using Pathfinding;
using DarkTonic.MasterAudio;

public class Fire : Entity
{
    private AudioSource audio;

    private Light light;
    private AlloyAreaLight areaLight;
    private Rigidbody rigidbody;
    private SphereCollider collider;
    private AIDanger danger;

    private Weapon weapon;
    private FireData fireData;
    private WeaponPacket weaponPacket;

    private float damageTimer;
    private float lifetime;
    private float despawnTimer;

    private ParticleSystem[] particles;

    private bool airMode;   

    private void Awake()
    {
        audio = gameObject.AddComponent<AudioSource>();
        audio.minDistance = 10;
        audio.maxDistance = 30;
        audio.volume = 0.1f;
        audio.spatialBlend = 1f;
        audio.rolloffMode = AudioRolloffMode.Linear;

        light = gameObject.AddComponent<Light>();
        light.range = 6;
        light.intensity = 4.5f;

        areaLight = gameObject.AddComponent<AlloyAreaLight>();

        gameObject.layer = LayerHelper.fire;

        collider = gameObject.AddComponent<SphereCollider>();
        collider.radius = 0.5f;

        rigidbody = gameObject.AddComponent<Rigidbody>();
        rigidbody.drag = 0f;
        rigidbody.angularDrag = 0;
        rigidbody.useGravity = false;
        rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

        particles = GetComponentsInChildren<ParticleSystem>();

        GameObject danger = new GameObject("Danger");
        // Parenting in local space keeps the danger marker centred on the fire.
        danger.transform.SetParent(transform, false);
        this.danger = danger.AddComponent<AIDanger>();
    }

    public static void CreateBurst(ImpactPacket ip, FireData fireData, WeaponPacket weaponPacket)
    {
        CreateBurst(ip.Point, ip.Dir, ip.Normal, fireData, weaponPacket);
    }

    public static void CreateBurst(Vector3 pos, Vector3 forward, Vector3 normal, FireData fireData, WeaponPacket weaponPacket)
    {
        // The count is 3 scaled by the fragment modifier, then rounded. For example, a
        // fragmentCount of 0.5 gives 4.5, and Mathf.RoundToInt rounds that half to even, giving 4.
        int count = Mathf.RoundToInt(3 * (1f + weaponPacket.WeaponModifier.fragmentCount));

        for (int i = 0; i < count; i++)
        {
            Vector3 dir = Vector3.zero;

            // A zero normal means there is no surface, so each fire picks a random whole-degree
            // heading around the vertical axis.
            if (normal == Vector3.zero)
            {
                dir = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0) * Vector3.forward;
            }
            else
            {
                // Rotating the reversed travel direction by 180 degrees about the normal reflects
                // it off the surface. Each fire then gets a random integer yaw from -45 up to 44
                // degrees.
                dir = Quaternion.LookRotation(Quaternion.AngleAxis(180, normal) * -forward) * Vector3.forward;
                dir = Quaternion.Euler(0, UnityEngine.Random.Range(-45, 45), 0) * dir;
            }

            // Flattening keeps the motion horizontal. A straight-up direction would flatten to
            // zero and the fire would not move.
            dir = Vector3.ProjectOnPlane(dir, Vector3.up).normalized;

            Fire.Create(pos, dir, fireData, weaponPacket);
        }

        MasterAudio.PlaySound3DAtVector3AndForget(fireData.burstSound.value, pos);
    }

    public static Fire Create(Entity parent, FireData fireData, WeaponPacket weaponPacket)
    {
        Fire fire = PoolHelper.Get(PoolHelper.Types.Entities).Spawn(PooledAssets.Fire, parent.transform.position, Quaternion.identity).GetComponent<Fire>();
        // The direction passed is zero, so a fire made this way stays where it spawns.
        fire.Init(fireData, weaponPacket, Vector3.zero);
        return fire;
    }

    public static Fire Create(Vector3 pos, Vector3 dir, FireData fireData, WeaponPacket weaponPacket)
    {
        Fire fire = PoolHelper.Get(PoolHelper.Types.Entities).Spawn(PooledAssets.Fire, pos, Quaternion.identity).GetComponent<Fire>();
        fire.Init(fireData, weaponPacket, dir);
        return fire;
    }

    private void Init(FireData fireData, WeaponPacket weaponPacket, Vector3 dir)
    {
        this.fireData = fireData;
        this.weaponPacket = weaponPacket;        

        // The scale and the AI danger radius both follow the area-of-effect radius.
        transform.localScale = Vector3.one * fireData.areaOfEffectData.radius.value;

        danger.Radius = fireData.areaOfEffectData.radius.value;

        // VelocityChange sets the starting speed directly, without regard to mass, and
        // RndHelper.Mod varies it per fire.
        rigidbody.AddForce(dir * FireData.fireSpeed * RndHelper.Mod(0.25f), ForceMode.VelocityChange);

        lifetime = fireData.lifetime.value * RndHelper.Mod(0.25f);

        foreach (ParticleSystem part in particles)
        {
            ParticleSystem.MainModule main = part.main;
            // Each particle system takes the data colour but keeps its own authored alpha.
            main.startColor = fireData.color.Color.SetAlpha(part.main.startColor.color.a);
            part.Play();
        }

        light.color = fireData.color.Color;
        light.intensity = 3f;

        audio.clip = fireData.loopSound;
        audio.volume = 0.1f;
        audio.Play();

        collider.sharedMaterial = fireData.physicMaterial;
    }

    private void FixedUpdate()
    {
        if (GameManager.IsPaused)
        {
            return;
        }

        // In the fade phase mod falls from 1 to 0 over one second and dims light, volume and scale
        // together. For example, with 0.5 s left the light is 1.5 and the scale is half the
        // radius.
        if (despawnTimer > 0)
        {
            float mod = despawnTimer / 1f;
            light.intensity = (3 * (mod));
            audio.volume = 0.1f * mod;

            despawnTimer -= Time.deltaTime;
            transform.localScale = fireData.areaOfEffectData.radius.value * Vector3.one * mod;            

            if (despawnTimer <= 0)
            {
                Despawn();
            }

            return;
        }

        NNInfoInternal info = AstarData.active.data.gridGraph.GetNearest(transform.position);

        // The first time the nearest grid node has tag 8, airMode turns on. Remaining lifetime is
        // then capped near one second, and deceleration takes that terrain's modifier.
        if(!airMode && info.node.Tag == 8u)
        {
            airMode = true;
            lifetime = Mathf.Min(lifetime, 1f * RndHelper.Mod(0.25f));
        }

        if(rigidbody.velocity != Vector3.zero)
        {
            float decell = (!airMode ? FireData.fireDecell : FireData.fireDecell * TerrainModifier.Get(8u).decellMod);
            rigidbody.velocity = MathHelper.Decelerate(rigidbody.velocity, decell, Time.deltaTime);
        }

        // damageTimer starts at 0, including after a reset. So the first area hit lands on the
        // first unpaused step, and then one follows every 0.25 s.
        damageTimer -= Time.deltaTime;
        if(damageTimer <= 0)
        {
            damageTimer = 0.25f;
            AreaOfEffect.Create(fireData.areaOfEffectData, weaponPacket, transform.position);
        }

        if(lifetime >= 0)
        {
            lifetime -= Time.deltaTime;
            // When lifetime crosses zero, the fade starts and particles stop emitting. The early
            // return above then skips everything else until Despawn.
            if(lifetime <= 0)
            {
                despawnTimer = 1f;                
                foreach (ParticleSystem part in particles)
                {
                    part.Stop();
                }
            }
        }
    }

    protected override void OnDespawned()
    {
        // Clearing these lets a reused fire deal damage at once and not resume an old fade or air
        // mode.
        damageTimer = 0f;
        despawnTimer = 0;
        rigidbody.velocity = Vector3.zero;

        airMode = false;

        base.OnDespawned();
    }
}
