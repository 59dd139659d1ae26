/*
 * A pooled point light whose intensity falls linearly from its start value to zero over its
 * lifetime. Create spawns it from the light pool, optionally under a parent, and Init stores the
 * parameters. When the lifetime runs out, Update returns the light to the pool, or only
 * deactivates it if despawn is false.
 */
using System;
using UnityEngine;

public class LightFX : MonoBehaviour
{
    const PoolHelper.Types pool = PoolHelper.Types.Light;
    new Light light;
    AlloyAreaLight areaLight;
    float lifetime;
    Params fx;
    bool despawn;

    [Serializable]
    public struct Params
    {
        public float lifetime;
        public float range;
        public float intensity;
        public Params(float lifetime, float range, float intensity)
        {
            this.lifetime = lifetime;
            this.range = range;
            this.intensity = intensity;
        }
    }

    void Awake()
    {
        light = GetComponent<Light>();
        areaLight = GetComponent<AlloyAreaLight>();
    }

    public static LightFX Create(Vector3 pos, Params fx, Color color, bool specularHighlight = true,
        Transform parent = null, bool despawn = true)
    {
        LightFX LightFX = PoolHelper.Get(PoolHelper.Types.Light).Spawn(Singleton<SharedAssets>.Instance.fx.lightFX.transform,
            pos, Quaternion.identity, parent).GetComponent<LightFX>();
        LightFX.Init(fx, color, specularHighlight, despawn);
        return LightFX;
    }

    void Init(Params fx, Color color, bool specularHighlight, bool despawn)
    {
        this.fx = fx;
        light.color = color;
        light.intensity = fx.intensity;
        light.range = fx.range;
        lifetime = fx.lifetime;
        this.despawn = despawn;
    }

    void Update()
    {
        // Intensity is set before the countdown, so the first frame is at full strength. For
        // example, intensity 4 and lifetime 0.5 give intensity 2 when 0.25 seconds remain.
        light.intensity = fx.intensity * lifetime / fx.lifetime;
        lifetime -= Time.deltaTime;
        if (lifetime <= 0)
        {
            if (despawn)
            {
                Despawn();
            }
            else
            {
                // A non-despawning light stays out of the pool, inactive, for whoever created it.
                gameObject.SetActive(false);
            }
        }
    }

    public void Despawn()
    {
        // Unparenting first keeps the pooled object from being left under, or destroyed with, its
        // old parent.
        transform.parent = null;
        PoolHelper.Get(PoolHelper.Types.Light).Despawn(transform);
    }
}
