/*
 * Spawns and drives pooled particle effects. A static Create method takes an instance from the FX
 * pool through SpawnLocal or SpawnWorld, and the matching Init method sets the type, the lifetime,
 * the material and the ParticleSystem modules, then emits particles or starts looping emission.
 * Each frame, UpdateParticles counts down a positive lifetime and despawns the effect when it runs
 * out. For Flash, Ring, Muzzle and Shockwave it also edits particles by hand through one static
 * buffer. Effects with lifetime -1 never expire by themselves: the caller keeps the returned
 * instance and ends it with Detach or Despawn, and Despawn runs Reset so the pooled object goes
 * back in a default state.
 */
#region

using System;
using UnityEngine;
using Random = UnityEngine.Random;

#endregion

public class ParticleFX : MonoBehaviour
{
    /// <summary>
    /// Serialized per-effect data: materials, tile counts, curves, gradients, sizes, lifetimes and
    /// rates that the Init methods read. Every effect reads its material from here.
    /// </summary>
    [SerializeField] private ParticleFXSettings settings = default;

    /// <summary>
    /// Awake sets the system's particle cap to this value, and particleBuffer has the same length,
    /// so GetParticles can never return more particles than the buffer holds.
    /// </summary>
    private const int maxParticles = 2048;
    private const int trailDensity = 4;
    private ParticleSystem system;
    private ParticleSystemRenderer renderer;

    /// <summary>
    /// Shared by all instances. Each UpdateParticles call fills it with GetParticles, edits it and
    /// writes it back with SetParticles in the same call, so its contents are not meant to carry
    /// from one instance or frame to the next.
    /// </summary>
    private static readonly ParticleSystem.Particle[] particleBuffer = new ParticleSystem.Particle[maxParticles];
    /// <summary>
    /// Particle count returned by the last GetParticles call. It bounds the loop in UpdateMuzzle
    /// and the count written back by SetParticles.
    /// </summary>
    private int particleCount;
    /// <summary>
    /// Seconds left before the effect despawns itself. Only a value above zero counts down. The
    /// Init methods set -1 for effects that live until the caller ends them, and Detach sets 2.
    /// </summary>
    private float lifetime;
    /// <summary>
    /// Set by each Init method. UpdateParticles reads it to pick the per-frame edit; only Flash,
    /// Ring, Muzzle and Shockwave have one.
    /// </summary>
    private Types type;

    public enum Types
    {
        Flash,
        Explosion,
        SmokeRing,
        Sparks,
        Flare,
        Light,
        Ring,
        Muzzle,
        DumbfireTrail,
        SmokeTrail,
        Glow,
        Shockwave,
        PickupGlow,
        Afterglow,
        DebrisTrail,
        VaporTrail,
        EngineTrail,
        HoverSteam,
        AfterburnerTrail,
        ExplosionSparks,
        Fade,
    }

    /// <summary>
    /// Runs once per pooled object, not on each reuse, so it only sets values that Reset never
    /// touches.
    /// </summary>
    private void Awake()
    {
        system = GetComponent<ParticleSystem>();
        var main = system.main;
        // system.main returns a struct that writes through to the particle system, which is why it
        // is assigned to a local variable and then changed.
        main.maxParticles = maxParticles;
        renderer = GetComponent<ParticleSystemRenderer>();
        // Caps how large a particle may be drawn relative to the viewport.
        renderer.maxParticleSize = 20;
    }

    private void Update()
    {
        UpdateParticles();
    }

    /// <summary>
    /// Rotates the pooled object so its forward (+Z) axis points along dir. A zero dir keeps the
    /// identity rotation, because LookRotation has no direction to use. The Local and World
    /// variants differ only in the prefab passed to the pool.
    /// </summary>
    private static ParticleFX SpawnLocal(Vector3 pos, Vector3 dir, Transform parent = null)
    {
        var rot = dir == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(dir);
        var particle = PoolHelper.Get(PoolHelper.Types.FX).Spawn(SharedAssets.Instance.fx.particleFXLocal.transform, pos, rot, parent)
            .GetComponent<ParticleFX>();
        // Restarts the reused system at time zero before Play, so a pooled instance starts its
        // simulation again from the beginning.
        particle.system.Simulate(0, false, true);
        particle.system.Play();
        return particle;
    }

    private static ParticleFX SpawnWorld(Vector3 pos, Vector3 dir, Transform parent = null)
    {
        var rot = dir == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(dir);
        var particle = PoolHelper.Get(PoolHelper.Types.FX).Spawn(SharedAssets.Instance.fx.particleFXWorld.transform, pos, rot, parent)
            .GetComponent<ParticleFX>();
        particle.system.Simulate(0, false, true);
        particle.system.Play();
        return particle;
    }

    public static void CreateFlash(Vector3 pos, float size, Color color, Transform parent = null)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitFlash(size, color, false);
    }

    /// <summary>
    /// Aims the flash along normal; InitFlash with planar true aligns the quad with the transform
    /// rather than the camera.
    /// </summary>
    public static void CreateFlashPlanar(Vector3 pos, Vector3 normal, float size, Color color, Transform parent = null)
    {
        var particle = SpawnLocal(pos, normal, parent);
        particle.InitFlash(size, color, true);
    }

    public static void CreateExplosion(Vector3 pos, float size, Transform parent = null)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitExplosion(size, false, 1);
    }

    public static void CreateExplosionPlanar(Vector3 pos, Vector3 normal, float size, Transform parent = null)
    {
        var particle = SpawnLocal(pos, normal, parent);
        particle.InitExplosion(size, true, 1);
    }

    /// <summary>
    /// The only difference from CreateExplosion is the 1.5 lifetime multiplier, which keeps the
    /// object alive half as long again before it despawns.
    /// </summary>
    public static void CreateExplosionSlow(Vector3 pos, float size, Transform parent = null)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitExplosion(size, false, 1.5f);
    }

    public static void CreateExplosionSlowPlanar(Vector3 pos, Vector3 normal, float size, Transform parent = null)
    {
        var particle = SpawnLocal(pos, normal, parent);
        particle.InitExplosion(size, true, 1.5f);
    }

    public static void CreateSmokeRing(Vector3 pos, Vector3 normal, float size)
    {
        var particle = SpawnLocal(pos, normal);
        particle.InitSmokeRing(size);
    }

    /// <summary>
    /// The sparks' velocities point mostly along local +Z, which SpawnLocal turns toward dir.
    /// </summary>
    public static void CreateSparks(Vector3 pos, Vector3 dir, float speed, int count, Color color)
    {
        var particle = SpawnLocal(pos, dir);
        particle.InitSparks(speed, count, color);
    }

    /// <summary>
    /// sizeMod is an int here and widens to float in InitExplosionSparks, where it scales both the
    /// spark size and the speed.
    /// </summary>
    public static void CreateExplosionSparks(Vector3 pos, int count, int sizeMod = 1)
    {
        var particle = SpawnLocal(pos, Vector3.zero);
        particle.InitExplosionSparks(count, sizeMod);
    }

    /// <summary>
    /// Flare, Glow, Light, Muzzle, the trails, PickupGlow and HoverSteam return the instance
    /// because their lifetime is -1, so the caller must end them with Detach or Despawn.
    /// </summary>
    public static ParticleFX CreateFlare(Vector3 pos, float size, float alpha, Color color, Transform parent)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitFlare(size, alpha, color);
        return particle;
    }

    public static ParticleFX CreateGlow(Vector3 pos, float size, Color color, Transform parent)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitGlow(size, color);
        return particle;
    }

    public static ParticleFX CreateLight(Vector3 pos, float size, Color color, Transform parent)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitLight(size, color);
        return particle;
    }

    public static void CreateRing(Vector3 pos, Vector3 normal, float size, Color color, Transform parent = null)
    {
        var particle = SpawnLocal(pos, normal, parent);
        particle.InitRing(size, color);
    }

    public static void CreateShockwave(Vector3 pos, Vector3 normal, float size, Transform parent = null)
    {
        var particle = SpawnLocal(pos, normal, parent);
        particle.InitShockwave(size);
    }

    public static ParticleFX CreateMuzzle(Vector3 pos, float size, Color color, Transform parent)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitMuzzle(size, color);
        return particle;
    }

    /// <summary>
    /// Corona and Afterglow share InitFade and differ only in which Fade settings block they pass.
    /// </summary>
    public static void CreateCorona(Vector3 pos, float size, Color color, Transform parent = null)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitFade(particle.settings.corona, size, color, false);
    }

    public static void CreateCoronaPlanar(Vector3 pos, Vector3 normal, float size, Color color, Transform parent = null)
    {
        var particle = SpawnLocal(pos, normal, parent);
        particle.InitFade(particle.settings.corona, size, color, true);
    }

    public static void CreateAfterglow(Vector3 pos, float size, Color color, Transform parent = null)
    {
        var particle = SpawnLocal(pos, Vector3.zero, parent);
        particle.InitFade(particle.settings.afterglow, size, color, false);
    }
    
    /// <summary>
    /// The trail effects use the world prefab and emit by distance, so they leave particles behind
    /// as the parent moves.
    /// </summary>
    public static ParticleFX CreateDumbfireTrail(Vector3 pos, Transform parent)
    {
        var particle = SpawnWorld(pos, Vector3.zero, parent);
        particle.InitDumbfireTrail();
        return particle;
    }

    public static ParticleFX CreateSmokeTrail(Vector3 pos, float size, Transform parent)
    {
        var particle = SpawnWorld(pos, Vector3.zero, parent);
        particle.InitSmokeTrail(size);
        return particle;
    }

    public static ParticleFX CreateAfterburnerTrail(Vector3 pos, float size, Transform parent)
    {
        var particle = SpawnWorld(pos, Vector3.zero, parent);
        particle.InitAfterburnerTrail(size);
        return particle;
    }

    public static ParticleFX CreateDebrisTrail(Vector3 pos, float size, Transform parent)
    {
        var particle = SpawnWorld(pos, Vector3.zero, parent);
        particle.InitDebrisTrail(size);
        return particle;
    }

    public static ParticleFX CreateVaporTrail(Vector3 pos, Transform parent)
    {
        var particle = SpawnWorld(pos, Vector3.zero, parent);
        particle.InitVaporTrail();
        return particle;
    }

    public static ParticleFX CreateEngineTrail(Vector3 pos, float size, Color color, Transform parent)
    {
        var particle = SpawnWorld(pos, Vector3.zero, parent);
        particle.InitEngineTrail(size, color);
        return particle;
    }

    /// <summary>
    /// The position comes from parent, so parent must not be null.
    /// </summary>
    public static ParticleFX CreatePickupGlow(float size, Color color, Transform parent)
    {
        var particle = SpawnLocal(parent.transform.position, Vector3.zero, parent);
        particle.InitPickupGlow(size, color);
        return particle;
    }
    
    public static ParticleFX CreateHoverSteam(Vector3 pos, float size, Transform parent)
    {
        // Spawns at the parent's position; the pos argument is not used here.
        var particle = SpawnWorld(parent.transform.position, Vector3.zero,  parent);
        particle.InitHoverSteam(size);
        return particle;
    }

    #region Construction

    /// <summary>
    /// Loops forever (lifetime -1). It combines two emission rates: 25 particles per second even at
    /// rest, plus more per unit of distance moved. Inherited velocity, external forces and drag
    /// shape how the steam drifts.
    /// </summary>
    private void InitHoverSteam(float size)
    {
        type = Types.HoverSteam;
        lifetime = -1;
        
        var s = settings.hoverSteam;
        renderer.material = s.material;
        SetAnimationTiles(s.tiles);
        SetSizeCurve(s.sizeCurve);
        SetColorGradient(s.colorGradient);

        var main = system.main;
        main.startSize = size * s.size;
        main.startLifetime = s.lifetime;
        main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
        main.startSpeed = 4;
        main.gravityModifier = 0.5f;
        main.loop = true;

        var shape = system.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 45;
        // Rotating 90 degrees about X turns the cone's axis from +Z to -Y, so particles leave the
        // emitter heading downward at startSpeed 4, and gravity at half strength then acts on
        // them.
        shape.rotation = new Vector3(90,0,0);
        shape.radius = size * 0.66f;
        shape.enabled = true;

        var inheritVelocity = system.inheritVelocity;
        inheritVelocity.curveMultiplier = 0.5f;
        inheritVelocity.enabled = true;
        
        var externalForces = system.externalForces;
        externalForces.multiplier = 1;
        externalForces.enabled = true;

        var limitVelocity = system.limitVelocityOverLifetime;
        limitVelocity.drag = 0.4f;
        limitVelocity.enabled = true;

        var emission = system.emission;
        // The distance rate falls as particles get larger. For example, size 2 and s.size 0.5 give
        // 40 / 1 = 40 particles per unit moved.
        emission.rateOverDistance = 40 / (size * s.size);
        emission.rateOverTime = 25;
        emission.enabled = true;

        system.Play();
    }

    /// <summary>
    /// Emits two particles that never die, a full-size one and one a third of that size, both with
    /// the settings alpha. Here alpha is given on a 0 to 255 scale and divided down to 0 to 1.
    /// </summary>
    private void InitPickupGlow(float size, Color color)
    {
        type = Types.PickupGlow;
        lifetime = -1;
        renderer.material = settings.pickupGlow.material;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color.SetAlpha(settings.pickupGlow.alpha / 255f),
            startSize = size,
            startLifetime = float.PositiveInfinity,
        };

        system.Emit(emitParams, 1);

        emitParams.startSize = size / 3f;
        system.Emit(emitParams, 1);
    }

    /// <summary>
    /// Uses the corona material rather than an engine-trail material, and tints each particle with
    /// the given color through startColor.
    /// </summary>
    private void InitEngineTrail(float size, Color color)
    {
        type = Types.EngineTrail;
        lifetime = -1;

        // Only this trail sets the scale on Init; Reset also sets it back to one when the object
        // returns to the pool.
        transform.localScale = Vector3.one;

        var s = settings.engineTrail;
        renderer.material = settings.corona.material;
        SetSizeCurve(s.sizeCurve);
        SetColorGradient(s.colorGradient);

        var main = system.main;
        main.startSize = size * s.size;
        main.startColor = color;
        main.startLifetime = s.lifetime;
        main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
        main.loop = true;

        var emission = system.emission;
        // rateOverDistance 16 / d spaces particles one sixteenth of their start size d apart. For
        // example, d = 0.5 gives 32 particles per unit moved.
        emission.rateOverDistance = 16 / (size * s.size);
        emission.rateOverTime = 0;
        emission.enabled = true;

        system.Play();
    }

    private void InitVaporTrail()
    {
        type = Types.VaporTrail;
        lifetime = -1;

        var s = settings.vaporTrail;
        renderer.material = s.material;
        SetSizeCurve(s.sizeCurve);
        SetColorGradient(s.colorGradient);
        SetAnimationTiles(s.tiles);

        var main = system.main;
        main.startSize = s.size;
        main.startLifetime = s.lifetime;
        main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
        main.loop = true;

        var emission = system.emission;
        // Size does not come from the caller here, so the spacing depends only on the settings:
        // four particles per start size of distance.
        emission.rateOverDistance = 4 / s.size;
        emission.rateOverTime = 0;
        emission.enabled = true;

        system.Play();
    }

    /// <summary>
    /// InitTrail sets the trail gradient, and InitSmoke then sets the material, tiles, drag and
    /// forces. SetSizeCurve follows and overrides nothing from either.
    /// </summary>
    private void InitSmokeTrail(float size)
    {
        type = Types.SmokeTrail;
        lifetime = -1;

        InitTrail();
        InitSmoke();

        var s = settings.smokeTrail;
        SetSizeCurve(s.sizeCurve);

        var main = system.main;
        main.startSize = size * s.size;
        // Half alpha makes each smoke puff half transparent before the trail gradient is applied.
        main.startColor = new Color(1, 1, 1, 0.5f);
        main.startLifetime = s.lifetime;
        main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
        main.loop = true;

        var emission = system.emission;
        // Spaces puffs a quarter of their start size apart. For example, size 1 and s.size 2 give
        // 2 puffs per unit moved, each 0.5 units apart.
        emission.rateOverDistance = 4 / (size * s.size);
        emission.rateOverTime = 0;
        emission.enabled = true;

        system.Play();
    }

    /// <summary>
    /// Reuses the smoke material and tile setup but with its own gradient, which replaces the one
    /// InitSmoke leaves untouched, and a spacing of one eighth of the start size.
    /// </summary>
    private void InitAfterburnerTrail(float size)
    {
        type = Types.AfterburnerTrail;
        lifetime = -1;

        InitSmoke();

        var s = settings.afterburnerTrail;
        SetSizeCurve(s.sizeCurve);
        SetColorGradient(s.colorGradient);

        var main = system.main;
        main.startSize = size * s.size;
        main.startLifetime = s.lifetime;
        main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
        main.loop = true;

        var emission = system.emission;
        emission.rateOverDistance = 8 / (size * s.size);
        emission.rateOverTime = 0;
        emission.enabled = true;

        system.Play();
    }

    private void InitDebrisTrail(float size)
    {
        type = Types.DebrisTrail;
        lifetime = -1;

        ParticleFXSettings.Explosion s;
        // Picks the explosion sheet from the trail size, with thresholds of 0.5, 1 and 2;
        // InitExplosion uses 4, 8 and 16 instead. For example, size 0.8 selects explosionMedium.
        if (size <= 0.5f)
            s = settings.explosionSmall;
        else if (size <= 1.0f)
            s = settings.explosionMedium;
        else if (size <= 2.0f)
            s = settings.explosionLarge;
        else
            s = settings.explosionHuge;

        var textureSheetAnimation = system.textureSheetAnimation;
        textureSheetAnimation.enabled = true;
        textureSheetAnimation.numTilesX = s.tiles.x;
        textureSheetAnimation.numTilesY = s.tiles.y;

        renderer.material = s.material;
        SetSizeCurve(settings.debrisTrail.sizeCurve);
        SetColorGradient(settings.debrisTrail.colorGradient);

        var main = system.main;
        main.startSize = size * settings.debrisTrail.size;
        main.startLifetime = settings.debrisTrail.lifetime;
        main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
        main.loop = true;

        var emission = system.emission;
        // Dense spacing: one eightieth of the start size. For example, size 1 and debrisTrail.size
        // 0.5 give 160 particles per unit moved.
        emission.rateOverDistance = 80 / (settings.debrisTrail.size * size);
        emission.rateOverTime = 0;
        emission.enabled = true;

        system.Play();
    }

    /// <summary>
    /// Draws the small-explosion sheet along a trail: the trail gradient, the dumbfire size and
    /// lifetime, and random start rotations.
    /// </summary>
    private void InitDumbfireTrail()
    {
        type = Types.DumbfireTrail;
        lifetime = -1;

        InitTrail();

        renderer.material = settings.explosionSmall.material;

        var main = system.main;
        main.startSize = settings.dumbfireTrail.size;
        main.startLifetime = settings.dumbfireTrail.lifetime;
        main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
        main.loop = true;

        var textureSheetAnimation = system.textureSheetAnimation;
        textureSheetAnimation.enabled = true;
        textureSheetAnimation.numTilesX = settings.explosionSmall.tiles.x;
        textureSheetAnimation.numTilesY = settings.explosionSmall.tiles.y;

        var emission = system.emission;
        emission.rateOverDistance = 4 / settings.dumbfireTrail.size;
        emission.rateOverTime = 0;
        emission.enabled = true;

        system.Play();
    }

    /// <summary>
    /// Emits a full-size particle and a one-third-size one with a finite lifetime. The object
    /// itself stays alive (lifetime -1) until the caller ends it, and UpdateMuzzle fades both
    /// particles every frame.
    /// </summary>
    private void InitMuzzle(float size, Color color)
    {
        type = Types.Muzzle;
        lifetime = -1;

        renderer.material = settings.muzzle.material;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color.SetAlpha(settings.muzzle.alpha / 255f),
            startSize = size,
            startLifetime = settings.muzzle.lifetime
        };

        system.Emit(emitParams, 1);

        emitParams.startSize = size / 3f;
        system.Emit(emitParams, 1);
    }

    /// <summary>
    /// Loops over every live particle, unlike the other update methods, because a muzzle emits two.
    /// Each decay is scaled by deltaTime so the fade rate is per second.
    /// </summary>
    private void UpdateMuzzle()
    {
        for (var i = 0; i < particleCount; i++)
        {
            AddAlpha(i, -settings.muzzle.alphaDecay * Time.deltaTime);
            AddSize(i, -settings.muzzle.sizeDecay * Time.deltaTime);
        }
    }

    /// <summary>
    /// Emits one particle of size 0 that UpdateShockwave grows every frame, so the size argument is
    /// not used. The object despawns when lifetime, taken from the ring settings, runs out.
    /// </summary>
    private void InitShockwave(float size)
    {
        type = Types.Shockwave;
        lifetime = settings.ring.lifetime;

        renderer.material = settings.shockwave.material;
        // Local alignment orients the quad with the transform, which SpawnLocal aimed along
        // normal, so the wave lies flat in that plane instead of facing the camera.
        renderer.alignment = ParticleSystemRenderSpace.Local;

        var emitParams = new ParticleSystem.EmitParams
        {
            startSize = 0,
            startColor = new Color(1f, 1f, 1f, 0.5f)
        };
        system.Emit(emitParams, 1);
    }

    /// <summary>
    /// Acts only on particle 0, the single particle Init emits. Its alpha falls and its size grows,
    /// both scaled by deltaTime.
    /// </summary>
    private void UpdateShockwave()
    {
        AddAlpha(0, -settings.shockwave.alphaDecayRate * Time.deltaTime);
        AddSize(0, settings.shockwave.sizeGrowthRate * Time.deltaTime);
    }

    /// <summary>
    /// One particle at the given size and color, aligned with the transform. UpdateRing then grows
    /// and fades it until lifetime despawns the object.
    /// </summary>
    private void InitRing(float size, Color color)
    {
        type = Types.Ring;
        lifetime = settings.ring.lifetime;

        renderer.material = settings.ring.material;
        renderer.alignment = ParticleSystemRenderSpace.Local;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color,
            startSize = size,
        };

        system.Emit(emitParams, 1);
    }

    private void UpdateRing()
    {
        AddAlpha(0, -settings.ring.alphaDecayRate * Time.deltaTime);
        AddSize(0, settings.ring.sizeGrowthRate * Time.deltaTime);
    }

    /// <summary>
    /// Three nested particles with infinite lifetime at full, one-third and one-sixth size, so a
    /// size of 6 gives 6, 2 and 1. Unlike Glow and Light, alpha comes from the caller on a 0 to 255
    /// scale.
    /// </summary>
    private void InitFlare(float size, float alpha, Color color)
    {
        type = Types.Flare;
        lifetime = -1;

        renderer.material = settings.flare.material;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color.SetAlpha(alpha / 255f),
            startSize = size,
            startLifetime = float.PositiveInfinity,
        };

        system.Emit(emitParams, 1);

        emitParams.startSize = size / 3;
        system.Emit(emitParams, 1);

        emitParams.startSize = size / 6;
        system.Emit(emitParams, 1);
    }

    private void InitGlow(float size, Color color)
    {
        type = Types.Glow;
        lifetime = -1;

        renderer.material = settings.glow.material;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color.SetAlpha(settings.glow.alpha / 255f),
            startSize = size,
            startLifetime = float.PositiveInfinity,
        };

        system.Emit(emitParams, 1);
    }

    private void InitLight(float size, Color color)
    {
        type = Types.Light;
        lifetime = -1;

        renderer.material = settings.light.material;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color.SetAlpha(settings.light.alpha / 255f),
            startSize = size,
            startLifetime = float.PositiveInfinity,
        };

        system.Emit(emitParams, 1);
    }

    /// <summary>
    /// The object lives 1.25 times the base spark lifetime, which leaves time for particles with
    /// randomized lifetimes to finish before it despawns.
    /// </summary>
    private void InitSparks(float speed, int count, Color color)
    {
        type = Types.Sparks;
        lifetime = settings.sparks.lifetime * 1.25f;

        renderer.material = settings.sparks.material;

        var textureSheetAnimation = system.textureSheetAnimation;
        textureSheetAnimation.enabled = true;
        textureSheetAnimation.numTilesX = settings.sparks.tiles.x;
        textureSheetAnimation.numTilesY = settings.sparks.tiles.y;

        var limitVelocityOverLifetime = system.limitVelocityOverLifetime;
        limitVelocityOverLifetime.enabled = true;
        limitVelocityOverLifetime.drag = settings.sparks.drag;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color,
        };

        count *= Mathf.RoundToInt(RndHelper.Mod(0.33f));
        for (var i = 0; i < count; i++)
        {
            emitParams.startSize = settings.sparks.size * RndHelper.Mod(0.25f);
            emitParams.startLifetime = settings.sparks.lifetime * RndHelper.Mod(0.25f);
            // Each spark starts within 0.05 units of the origin, so the burst does not come from
            // one exact point.
            emitParams.position = Random.insideUnitSphere * 0.05f;

            // With z fixed at 1 and x and y within plus or minus 0.5, every spark heads along +Z,
            // tilted at most about 27 degrees per axis (atan 0.5).
            var v = new Vector3
            (
                Random.Range(-0.5f, 0.5f),
                Random.Range(-0.5f, 0.5f),
                1.0f
            );
            emitParams.velocity = v * speed * RndHelper.Mod(0.25f);
            system.Emit(emitParams, 1);
        }
    }

    private void InitExplosionSparks(int count, float sizeMod)
    {
        type = Types.ExplosionSparks;
        lifetime = settings.explosionSparks.lifetime * 1.25f;

        renderer.material = settings.explosionSparks.material;

        var textureSheetAnimation = system.textureSheetAnimation;
        textureSheetAnimation.enabled = true;
        textureSheetAnimation.numTilesX = settings.explosionSparks.tiles.x;
        textureSheetAnimation.numTilesY = settings.explosionSparks.tiles.y;

        var limitVelocityOverLifetime = system.limitVelocityOverLifetime;
        limitVelocityOverLifetime.enabled = true;
        limitVelocityOverLifetime.drag = settings.explosionSparks.drag;

        var main = system.main;
        main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
        main.gravityModifier = 1;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = Colors.Blast.Color.SetAlpha(0.25f),
        };

        count *= Mathf.RoundToInt(RndHelper.Mod(0.33f));
        for (var i = 0; i < count; i++)
        {
            emitParams.startSize = settings.explosionSparks.size * sizeMod * RndHelper.Mod(0.5f);
            emitParams.startLifetime = settings.explosionSparks.lifetime * RndHelper.Mod(0.33f);
            emitParams.position = Random.insideUnitSphere * 0.05f;

            // The random part is at most (1 + 1) / 4 = 0.5 long, so with the 0.5 upward bias the
            // starting vertical velocity is never negative. Sparks begin level or rising, and
            // gravityModifier 1 then pulls them down.
            var v = Vector3.up * 0.5f + (Random.insideUnitSphere + Random.onUnitSphere) / 4;
            emitParams.velocity = v * settings.explosionSparks.speed * sizeMod;

            system.Emit(emitParams, 1);
        }
    }

    /// <summary>
    /// One particle, with its particle lifetime equal to the object's lifetime, so both end
    /// together. UpdateFlash shrinks it every frame. Planar aligns it with the transform; otherwise
    /// it faces the camera.
    /// </summary>
    private void InitFlash(float size, Color color, bool planar)
    {
        type = Types.Flash;
        lifetime = settings.flash.lifetime;

        renderer.material = settings.flash.material;
        renderer.alignment = planar ? ParticleSystemRenderSpace.Local : ParticleSystemRenderSpace.View;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color,
            startSize = size,
            startLifetime = settings.flash.lifetime
        };

        system.Emit(emitParams, 1);
    }

    /// <summary>
    /// Particle 0 is the only flash particle; AddSize stops the shrinking at zero.
    /// </summary>
    private void UpdateFlash()
    {
        AddSize(0, -settings.flash.decayRate * Time.deltaTime);
    }

    /// <summary>
    /// Fading comes from the color-over-lifetime gradient rather than from per-frame edits, so
    /// Types.Fade has no branch in UpdateParticles.
    /// </summary>
    private void InitFade(ParticleFXSettings.Fade fade, float size, Color color, bool planar)
    {
        type = Types.Fade;
        lifetime = fade.lifetime;

        renderer.material = fade.material;
        renderer.alignment = planar ? ParticleSystemRenderSpace.Local : ParticleSystemRenderSpace.View;

        SetColorGradient(fade.colorGradient);

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = color,
            startSize = size,
            startLifetime = fade.lifetime
        };

        system.Emit(emitParams, 1);
    }

    private void InitExplosion(float size, bool planar, float lifetimeMod)
    {
        type = Types.Explosion;

        ParticleFXSettings.Explosion explosion;

        // Picks the sprite sheet by size: up to 4 small, up to 8 medium, up to 16 large, otherwise
        // huge. For example, size 10 selects explosionLarge.
        if (size <= 4)
            explosion = settings.explosionSmall;
        else if (size <= 8)
            explosion = settings.explosionMedium;
        else if (size <= 16)
            explosion = settings.explosionLarge;
        else
            explosion = settings.explosionHuge;

        // lifetimeMod stretches only the object and particle lifetime, not the sheet. The texture
        // sheet plays once over the particle lifetime, so the slow variants animate more slowly.
        lifetime = explosion.lifetime * lifetimeMod;

        var textureSheetAnimation = system.textureSheetAnimation;
        textureSheetAnimation.enabled = true;
        textureSheetAnimation.numTilesX = explosion.tiles.x;
        textureSheetAnimation.numTilesY = explosion.tiles.y;

        renderer.material = explosion.material;
        renderer.alignment = planar ? ParticleSystemRenderSpace.Local : ParticleSystemRenderSpace.View;

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = Color.white,
            startSize = size,
            startLifetime = lifetime,
            rotation = Random.Range(0, 360)
        };

        system.Emit(emitParams, 1);
    }

    private void InitTrail()
    {
        SetColorGradient(settings.trailGradient);
    }

    /// <summary>
    /// The module structs write through to the system, so enabling the module and setting the
    /// gradient here takes effect directly.
    /// </summary>
    private void SetColorGradient(Gradient g)
    {
        var colorOverLifetime = system.colorOverLifetime;
        colorOverLifetime.enabled = true;
        colorOverLifetime.color = g;
    }

    private void SetSizeCurve(AnimationCurve c)
    {
        var sizeOverLifetime = system.sizeOverLifetime;
        sizeOverLifetime.enabled = true;
        // A multiplier of 1 makes the curve values plain factors on each particle's startSize over
        // its lifetime.
        sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1, c);
    }

    private void SetAnimationTiles(Vector2Int tiles)
    {
        var textureAnimation = system.textureSheetAnimation;
        textureAnimation.enabled = true;
        textureAnimation.numTilesX = tiles.x;
        textureAnimation.numTilesY = tiles.y;
    }

    /// <summary>
    /// Shared smoke setup: sheet tiles, drag, external forces, material and vertex streams. The
    /// large sortingFudge changes where smoke sorts against other transparent renderers. Reset sets
    /// the vertex streams and fudge back.
    /// </summary>
    private void InitSmoke()
    {
        var textureSheetAnimation = system.textureSheetAnimation;
        textureSheetAnimation.enabled = true;
        textureSheetAnimation.numTilesX = settings.smoke.tiles.x;
        textureSheetAnimation.numTilesY = settings.smoke.tiles.y;

        var limitVelocity = system.limitVelocityOverLifetime;
        limitVelocity.enabled = true;
        limitVelocity.drag = settings.smoke.drag;

        var external = system.externalForces;
        external.multiplier = 1;
        external.enabled = true;

        renderer.material = settings.smoke.material;
        renderer.SetActiveVertexStreams(settings.smoke.vertexStreams);
        renderer.sortingFudge = 10000;
    }

    private void InitSmokeRing(float size)
    {
        type = Types.SmokeRing;
        lifetime = settings.smokeRing.lifetime;

        InitSmoke();
        SetColorGradient(settings.smokeRing.colorGradient);

        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = new Color(0.5f, 0.5f, 0.5f, 0.25f),
            startLifetime = settings.smokeRing.lifetime,
        };

        // args is a float, so the loop runs ceil(args) times for positive values and not at all
        // for zero. For example, size 2 and density 6 give 12 puffs spaced 30 degrees apart.
        var args = size * settings.smokeRing.density;

        for (var n = 0; n < args; n++)
        {
            // Each puff's direction lies on the unit circle in the transform's local XZ plane, and
            // TransformDirection then rotates it with the object that SpawnLocal aimed along
            // normal.
            var v = new Vector3(Mathf.Sin(2 * Mathf.PI / args * n), 0, Mathf.Cos(2 * Mathf.PI / args * n));
            emitParams.startSize = settings.smokeRing.size * size * RndHelper.Mod(0.15f);
            emitParams.velocity = transform.TransformDirection(v) * settings.smokeRing.speed * size;
            emitParams.rotation = Random.Range(0f, 360f);
            system.Emit(emitParams, 1);
        }
    }

    #endregion

    #region Controls

    /// <summary>
    /// Changes only the buffered copy; UpdateParticles writes it back with SetParticles. Clamping
    /// at zero keeps the size from going negative.
    /// </summary>
    private void AddSize(int particle, float add)
    {
        particleBuffer[particle].startSize = Mathf.Max(0, particleBuffer[particle].startSize + add);
    }

    private void AddColor(int particle, float add)
    {
        var c = particleBuffer[particle].startColor;
        particleBuffer[particle].startColor = new Color(c.r + add, c.g + add, c.b + add, c.a);
    }

    /// <summary>
    /// Changes the alpha of the buffered start color and keeps r, g and b as read. Negative values
    /// fade the particle.
    /// </summary>
    private void AddAlpha(int particle, float add)
    {
        var c = particleBuffer[particle].startColor;
        particleBuffer[particle].startColor = new Color(c.r, c.g, c.b, c.a + add);
    }

    #endregion

    #region Update

    /// <summary>
    /// Runs every frame from Update: first the countdown, then the hand edits.
    /// </summary>
    private void UpdateParticles()
    {
        // A lifetime of -1 or 0 skips the countdown entirely. For example, a lifetime of 0.5 with
        // frames of 0.2 seconds goes to 0.3, then 0.1, then -0.1, and despawns on the third frame.
        if (lifetime > 0)
        {
            lifetime -= Time.deltaTime;
            if (lifetime <= 0)
            {
                Despawn();
                // Returns right after Despawn so a reset, pooled object does not read or write
                // particles.
                return;
            }
        }

        // Only these four types change particles by hand; every other type relies on the particle
        // modules set in Init.
        if (type == Types.Flash || type == Types.Ring || type == Types.Muzzle || type == Types.Shockwave)
        {
            // If the particle has already died, the count is 0. The update methods still touch
            // index 0 of the buffer, but SetParticles with count 0 writes nothing back.
            particleCount = system.GetParticles(particleBuffer);

            switch (type)
            {
                case Types.Flash:
                    UpdateFlash();
                    break;
                case Types.Ring:
                    UpdateRing();
                    break;
                case Types.Muzzle:
                    UpdateMuzzle();
                    break;
                case Types.Shockwave:
                    UpdateShockwave();
                    break;
            }

            // Writes back the buffer only while the object is active.
            if (gameObject.activeSelf)
                system.SetParticles(particleBuffer, particleCount);
        }
    }

    #endregion

    #region Destruction

    /// <summary>
    /// Puts the system back into a neutral state before pooling. Each Init method changes only the
    /// modules it needs and counts on the others being disabled here, so any module enabled by a
    /// new Init must be disabled here too.
    /// </summary>
    private void Reset()
    {
        // Stopping with clear removes live particles at once, so none show when the object is
        // reused elsewhere.
        system.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

        // Unparenting keeps the pooled object from following its last owner.
        transform.parent = null;
        transform.localScale = Vector3.one;

        var textureSheetAnimation = system.textureSheetAnimation;
        textureSheetAnimation.enabled = false;

        var main = system.main;
        main.startColor = Color.white;
        main.startSize = 1;
        main.startSizeMultiplier = 1;
        main.startSpeed = 0;
        main.gravityModifier = 0;
        main.loop = false;

        var emission = system.emission;
        emission.enabled = false;

        var shape = system.shape;
        shape.enabled = false;

        var sizeModule = system.sizeOverLifetime;
        sizeModule.enabled = false;

        var colorModule = system.colorOverLifetime;
        colorModule.enabled = false;

        var lifetimeModule = system.limitVelocityOverLifetime;
        lifetimeModule.enabled = false;

        var externalModule = system.externalForces;
        externalModule.enabled = false;

        var inheritModule = system.inheritVelocity;
        inheritModule.enabled = false;

        renderer.alignment = ParticleSystemRenderSpace.View;
        renderer.SetActiveVertexStreams(settings.defaultVertexStreams);
        renderer.sortingFudge = 0;
    }

    /// <summary>
    /// Ends a long-lived effect gently. Stop ends emission but keeps live particles, unparenting
    /// leaves them where they are instead of moving with the owner, and the 2-second lifetime makes
    /// UpdateParticles despawn the object after that.
    /// </summary>
    public void Detach()
    {
        system.Stop();
        transform.parent = null;
        lifetime = 2f;
    }

    /// <summary>
    /// Reset runs before the object goes back to the pool so the next Create call gets cleared
    /// particles and default modules.
    /// </summary>
    public void Despawn()
    {
        Reset();
        PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
    }

    #endregion
}
