/*
 * Shows six glowing particles circling the parent, each followed by a trail, using a particle
 * system taken from the FX pool. Create parents the pooled instance and calls Init, which emits
 * the particles and spawns the trails. Each frame, Update reads the inherited particle buffer,
 * moves particle i and trail i to the same orbit point, and writes the buffer back. OnDespawned
 * releases the trails and resets the timer and particles, so the pooled instance starts fresh on
 * its next spawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class FXWeaponGlow : FXParticles
{
    [SerializeField]
    Material glow;
    [SerializeField]
    TrailData trail;

    const int orbiterCount = 6;
    const float orbitDist = 1.25f;
    const float orbitRate = 180f;
    const float glowSize = 0.45f;

    float localTime;
    List<TrailFX> trails = new List<TrailFX>(orbiterCount);

    public static FXWeaponGlow Create(Transform parent, Color color)
    {
        FXWeaponGlow glow = PoolHelper.Get(PoolHelper.Types.FX)
            .Spawn(PooledAssets.WeaponGlow).GetComponent<FXWeaponGlow>();
        // Passing false keeps the pooled prefab's local position and rotation under the new
        // parent, so the glow sits at the parent's origin.
        glow.transform.SetParent(parent, false);
        glow.Init(color);
        return glow;
    }

    void Init(Color color)
    {
        // Local simulation space makes the orbit positions relative to this transform, so the ring
        // moves with the parent.
        SimulationSpace = ParticleSystemSimulationSpace.Local;
        Renderer.material = glow;

        for (int i = 0; i < orbiterCount; i++)
        {
            ParticleSystem.EmitParams emit = new ParticleSystem.EmitParams();
            Vector3 pos = GetOrbitPos(i, 0);
            emit.position = pos;
            // Each of the six particles gets one sixth of the colour.
            emit.startColor = color / orbiterCount;
            emit.startSize = glowSize;
            // An infinite lifetime keeps the particles alive until Reset runs in OnDespawned.
            emit.startLifetime = float.PositiveInfinity;

            System.Emit(emit, 1);

            TrailFX trailFX = TrailFX.Create(trail, color, transform.TransformPoint(pos), transform);
            trails.Add(trailFX);
        }
    }

    void Update()
    {
        // The particle buffer must be fetched before the loop edits positions, and SetBuffer must
        // run afterwards, or the edits never reach the system.
        GetBuffer();
        for (int i = 0; i < ParticleCount; i++)
        {
            Vector3 orbitPos = GetOrbitPos(i, localTime);
            particleBuffer[i].position = orbitPos;
            // Trails are indexed with the particle index, so this relies on there being a trail
            // for every live particle.
            trails[i].transform.position = transform.TransformPoint(orbitPos);
        }
        SetBuffer();
        localTime += Time.deltaTime;
    }

    Vector3 GetOrbitPos(int index, float time)
    {
        // The orbiters are spaced evenly around the vertical axis; for example, index 2 of 6 gives
        // 120 degrees.
        float v = (float)index / orbiterCount * 360;
        float deg = v + orbitRate * localTime;
        Vector3 forward = Quaternion.Euler(0,v,0) * new Vector3(-1,1,0);
        // The tilted axis turns the forward offset of length 1.25, and the angle advances 180
        // degrees per second of localTime.
        Vector3 dist = Quaternion.AngleAxis(deg, forward) * Vector3.forward * orbitDist;
        return dist;
    }

    void OnDespawned()
    {
        foreach (var t in trails) { t.Despawn(); }
        trails.Clear();
        localTime = 0;
        Reset();
    }
}
