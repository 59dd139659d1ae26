/*
 * Controls a muzzle flash light. The light is enabled only while lightTimer is positive, and its
 * intensity fades along a fourth-power curve over 0.175 seconds. Despawning resets the timer, so a
 * pooled instance starts dark.
 */
using UnityEngine;

public class MuzzleFX : MonoBehaviour
{
    public float lightSize = 1;

    Barrel barrel;

    ParticleSystem[] particles;
    Light light;
    Weapon weapon;

    const float lightRange = 6;
    const float lightIntensity = 8;
    const float lightDuration = 0.175f;
    float lightTimer;

    void Awake()
    {
        particles = GetComponentsInChildren<ParticleSystem>();
        light = GetComponent<Light>();
        // The range is set once in Awake, so later changes to lightSize do not take effect.
        light.range = lightSize * lightRange;
    }

    public void Init(Barrel barrel, Weapon weapon)
    {
        this.barrel = barrel;
        this.weapon = weapon;
    }

    private void LateUpdate()
    {
        light.enabled = lightTimer > 0;
        if (lightTimer > 0)
        {
            lightTimer -= Time.deltaTime;
            float n = (float)lightTimer / lightDuration;
            // For example, with half the duration left, n is 0.5 to the fourth power, which is
            // 0.0625, giving intensity 0.5.
            n = Mathf.Pow(n, 4.0f);
            n = Mathf.Clamp(n, 0, 1);
            light.intensity = lightIntensity * n;
        }
    }

    public void PlayMuzzleFX(Weapon sender, WeaponEventArgs e)
    {
    }

    void OnDespawned()
    {
        lightTimer = 0;
    }
}
