/*
 * Drives a pooled world-space trail. Awake adds and configures a particle system once. Create
 * spawns the trail from the weapon-trail pool, parents it and calls Init, which applies the
 * WeaponTrail settings and starts playing. Detach stops emission, unparents the trail and starts a
 * two-second countdown. When the countdown ends, Update clears the particles and returns the trail
 * to the pool.
 */
using UnityEngine;

public class FXWeaponTrail : MonoBehaviour
{
    const PoolHelper.Types pool = PoolHelper.Types.WeaponTrail;
    ParticleSystem system;
    ParticleSystemRenderer renderer;

    float lifetime;

    void Awake()
    {
        // Adding a ParticleSystem also adds its ParticleSystemRenderer, which is why the renderer
        // can be fetched right after.
        system = gameObject.AddComponent<ParticleSystem>();
        renderer = gameObject.GetComponent<ParticleSystemRenderer>();

        ParticleSystem.MainModule main = system.main;
        main.playOnAwake = false;
        main.loop = true;
        // World simulation space leaves emitted particles behind as the parent moves, which draws
        // the trail.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.scalingMode = ParticleSystemScalingMode.Local;
        main.startRotation = new ParticleSystem.MinMaxCurve(0,360);

        ParticleSystem.ShapeModule shape = system.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;

        ParticleSystem.LimitVelocityOverLifetimeModule lim = system.limitVelocityOverLifetime;
        lim.multiplyDragByParticleSize = false;
        lim.multiplyDragByParticleVelocity = false;

        ParticleSystem.SizeOverLifetimeModule size = system.sizeOverLifetime;
        size.enabled = true;

        ParticleSystem.ColorOverLifetimeModule colorOver = system.colorOverLifetime;
        colorOver.enabled = true;
    }

    public static FXWeaponTrail Create(Vector3 pos, Transform parent, WeaponTrail wt, Color color)
    {
        Transform inst = PoolHelper.Get(pool).Spawn(PooledAssets.WeaponTrail, pos, Quaternion.identity);
        FXWeaponTrail trail = inst.GetComponent<FXWeaponTrail>();
        trail.transform.parent = parent;
        trail.Init(wt, color);
        return trail;
    }

    void Init(WeaponTrail wt, Color color)
    {
        // Local scale is reset after reparenting so each reuse starts from unit scale.
        transform.localScale = Vector3.one;
        renderer.material = wt.material;

        ParticleSystem.MainModule main = system.main;
        main.startColor = color;
        main.startSize = 1f;
        main.startLifetime = wt.lifetime;
        main.gravityModifier = wt.gravity;
        main.startSpeed = wt.speed;

        ParticleSystem.ShapeModule shape = system.shape;
        shape.radius = wt.radius;

        ParticleSystem.EmissionModule emission = system.emission;
        // Emission is per distance travelled, so a trail that does not move emits nothing.
        emission.rateOverDistance = wt.emissionRate;

        ParticleSystem.SizeOverLifetimeModule size = system.sizeOverLifetime;
        // This curve gives each particle a random constant size multiplier between 1 and wt.size.
        size.size = new ParticleSystem.MinMaxCurve(1, wt.size);

        ParticleSystem.ColorOverLifetimeModule colorOver = system.colorOverLifetime;
        colorOver.color = wt.color;

        ParticleSystem.LimitVelocityOverLifetimeModule limitOver =
            system.limitVelocityOverLifetime;
        limitOver.drag = wt.drag;

        ParticleSystem.TextureSheetAnimationModule textureSheet =
            system.textureSheetAnimation;
        // A zero tile count turns texture-sheet animation off, so a single-image material is shown
        // whole.
        if (wt.tiles != Vector2Int.zero)
        {
            textureSheet.numTilesX = wt.tiles.x;
            textureSheet.numTilesY = wt.tiles.y;
            textureSheet.enabled = true;
        }
        else
        {
            textureSheet.enabled = false;
        }

        system.Play();
    }

    public void MultiplySize(float mul)
    {
        ParticleSystem.MainModule main = system.main;
        // The start size is set to 1 + mul rather than multiplied, while the radius is multiplied.
        // For mul 0.5, the start size becomes 1.5 and the radius grows by 1.5 times with each
        // call.
        main.startSize = new ParticleSystem.MinMaxCurve(1 + mul);

        ParticleSystem.ShapeModule shape = system.shape;
        shape.radius *= 1 + mul;
    }

    void Update()
    {
        // A lifetime of zero means no countdown is running; only Detach starts one.
        if (lifetime > 0)
        {
            lifetime -= Time.deltaTime;
            if (lifetime <= 0)
            {
                Despawn();
            }
        }
    }

    public void Detach()
    {
        // Stop halts emission but lets live particles fade out during the two seconds before
        // despawn.
        system.Stop();
        transform.parent = null;
        lifetime = 2;
    }

    void Despawn()
    {
        // Particles are cleared before pooling so a reused trail does not show old particles at
        // its new position.
        system.Clear();
        PoolHelper.Get(pool).Despawn(transform);
    }
}
