/*
 * A pooled entity that pulls ships and projectiles toward its centre until its lifetime ends.
 * Create spawns it from the FX pool, places it and calls Init, which sets the radius and lifetime,
 * starts the light and particles, plays the hit effects and sound, and does one full-strength
 * pull. After that, FixedUpdate pulls every 0.05 seconds. Update counts down the lifetime, emits a
 * pulse every half second and fades out in the final second. When the lifetime ends, the well
 * returns to the FX pool.
 */
using UnityEngine;

public class GravityWell : Entity
{
    float fxDelay = 0.5f;
    float fxTimer;

    new Light light;
    AlloyAreaLight areaLight;
    GravityWellData data;
    AIDanger danger;
    float radius;
    int owner;

    [SerializeField]
    ParticleSystem glow;
    [SerializeField]
    ParticleSystem rings;

    float lifetime;
    float pullTimer;

    const float pullInterval = 0.05f;
    const int shipMask = LayerHelper.shipMask;
    const int projectileMask = LayerHelper.projectileMask;

    void Awake()
    {
        gameObject.layer = LayerHelper.fx;
        light = GetComponent<Light>();
        areaLight = GetComponent<AlloyAreaLight>();
        // The AIDanger is added once per pooled object; Init only updates its radius on each
        // reuse.
        danger = gameObject.AddComponent<AIDanger>();
    }

    public static void Create(Vector3 pos, GravityWellData data, int owner)
    {
        var g = PoolHelper.Get(PoolHelper.Types.FX).Spawn(Singleton<SharedAssets>.Instance.fx.gravityWell.transform).GetComponent<GravityWell>();
        g.transform.position = pos;
        g.Init(data, owner);
    }

    void Init(GravityWellData data, int owner)
    {
        this.data = data;
        this.owner = owner;
        // The owner's radius modifier is applied here; the pull and AI danger use the scaled radius,
        // while the visuals use the unscaled data radius.
        radius = data.radius.value;
        Ship ship = Get(owner) as Ship;
        if (ship)
        {
            radius *= (1 + ship.WeaponModifier.radius);
        }
        lifetime = data.lifetime.value;
        danger.Radius = radius;

        light.intensity = 6;
        light.color = data.color.Color;
        // The light reaches 1.5 times the unscaled data radius.
        light.range = data.radius.value * 1.5f;
        areaLight.HasSpecularHighlight = false;

        fxTimer = 0;

        ParticleSystem.MainModule main = glow.main;
        main.startSize = data.radius.value * 9;
        main.startColor = data.color.Color / 9;
        glow.Play();

        main = rings.main;
        main.startColor = data.color.Color / 6;
        main.startSize = data.radius.value * 3;
        rings.Play();

        FXFlash.Create(transform.position, Vector3.up, transform, data.radius.value * 2.25f, data.color.Color);
        FXShockwave.Create(transform.position, data.radius.value * 2, 0.5f, data.color.Color);

        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("Gravity Well Hit", transform);
        // The opening pull uses a modifier of 1, which is 20 times the 0.05 used by the timed
        // pulls, so impact gives a strong initial tug.
        Pull(1);
    }

    void Update()
    {
        // While paused, the lifetime and the visuals freeze.
        if (GameManager.IsPaused) { return; }
        lifetime -= Time.deltaTime;
        if (lifetime <= 0)
        {
            PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
        }
        else
        {
            fxTimer -= Time.deltaTime;
            if (fxTimer <= 0)
            {
                fxTimer = fxDelay;
                // No pulse starts in the final half second, so none outlives the well.
                if (lifetime > fxDelay)
                {
                    Blast.Create(transform.position, data.radius.value, 0, fxDelay * 2,  data.color.Color / 2, 0.5f);
                }
            }
            if (lifetime < 1)
            {
                glow.Stop();
                rings.Stop();
                // Because the lerp starts from the current intensity each frame, and t grows from
                // 0 toward 1 as lifetime falls, the light dims faster and faster until it is dark.
                light.intensity = Mathf.Lerp(light.intensity, 0, 1 - lifetime);
            }
        }
    }

    void FixedUpdate()
    {
        UpdatePull();
    }

    void UpdatePull()
    {
        if (pullTimer > 0)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step. With a 0.02 step, the timer
            // goes 0.05, 0.03, 0.01, -0.01, so a pull happens every fourth fixed step.
            pullTimer -= Time.deltaTime;
        }
        else
        {
            pullTimer = pullInterval;
            Pull(pullInterval);
        }
    }

    void Pull(float pullMod)
    {
        // The shared first collider buffer caps how many hits are counted, and its contents are
        // only valid until the next overlap query uses it.
        int hits = Physics.OverlapSphereNonAlloc(transform.position,
            radius, PhysicsHelper.cBuffers[0],
            shipMask | projectileMask);

        for (int i = 0; i < hits; i++)
        {
            GameObject pulled = PhysicsHelper.cBuffers[0][i].gameObject;

            // This direction points from the object toward the well, so a positive magnitude draws
            // it inward.
            Vector3 dir = (transform.position - pulled.transform.position).normalized;

            float dist = Vector3.Distance(transform.position, pulled.transform.position);

            float mag = GetMagnitude(dist, radius);
            Vector3 v = dir * mag * pullMod * 1.5f;
            // The layer is turned into a bit and tested against each mask, so ships are handled
            // first and projectiles only otherwise.
            if (((1 << pulled.layer) & shipMask) != 0)
            {
                Ship s = pulled.GetComponent<Ship>();
                // Ships are scaled by their own MoveSpeed, and projectiles by half of theirs.
                v *= s.MoveSpeed;
                s.AddExternalForce(v, false);
            }
            else if (((1 << pulled.layer) & projectileMask) != 0) {
                Projectile pro = pulled.GetComponent<Projectile>();
                v *= pro.MoveSpeed * 0.5f;
                pro.AddForce(v, false); }
        }

        // A negative strength, scaled by the same pull modifier, is passed to the debris push.
        Debris.PushDebris(transform.position, radius, pullMod * -2.5f);
    }

    public static float GetMagnitude(float dist, float radius)
    {
        // For example, with radius 8: at distance 0.5, f is 0.9375, so the result is 0. At
        // distance 4, f is 0.5, so the result is 0.5. At distance 8, the result is 1. Objects in
        // the innermost eighth get no force, and the force grows outward.
        float f = 1 - dist / radius;
        if (f < (7f/8f))
        {
            return dist / radius;
        }
        return 0;
    }

    protected override void OnDespawned()
    {
        base.OnDespawned();
        // Clearing the timer makes a reused well pull on its first fixed step.
        pullTimer = 0;
    }
}
