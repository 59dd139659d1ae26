/*
 * Builds a decorative lamp on a new, unpooled GameObject. Init writes the room colours into the
 * given material and adds a light with randomised range and intensity. It also adds a one-particle
 * glow. With a 10% chance, it adds spark effects and a LightFlicker that switches the lamp through
 * SetLightState. OnEnable and OnDisable restart or clear the glow as the object is toggled.
 */
using System;
using UnityEngine;

public class Lamp : MonoBehaviour
{
    new Light light;
    AlloyAreaLight areaLight;
    ParticleSystem glow;
    Material material;
    Color color;
    ParticleSystem sparks;

    const float lightRange = 8;
    const float lightIntensity = 5;
    const float flickerChance = 0.1f;

    public static Lamp Create(Vector3 pos, Quaternion rot, Transform parent, Color color, Material material, RoomEnvironment env)
    {
        Lamp lamp = new GameObject("Lamp").AddComponent<Lamp>();
        lamp.transform.position = pos;
        lamp.transform.rotation = rot;
        lamp.transform.parent = parent;
        lamp.Init(color, material, env);
        return lamp;
    }

    void Init(Color color, Material material, RoomEnvironment env)
    {
        this.color = color;
        this.material = material;
        // SetColor changes the passed Material itself, so every renderer using that material sees
        // these team colours.
        material.SetColor("_TeamColor0", env.materialColors[0]);
        material.SetColor("_TeamColor1", env.materialColors[1]);
        material.SetColor("_TeamColor2", env.materialColors[2]);
        material.SetColor("_TeamColor3", env.materialColors[3]);

        light = gameObject.AddComponent<Light>();
        light.range = lightRange * RndHelper.Mod(0.25f);
        light.intensity = lightIntensity * RndHelper.Mod(0.25f);
        light.shadows = LightShadows.None;
        areaLight = gameObject.AddComponent<AlloyAreaLight>();

        glow = gameObject.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = glow.main;
        main.startLifetime = 5;
        // One looping particle that never moves gives a single steady glow sprite at the lamp.
        main.maxParticles = 1;
        main.startSpeed = 0;
        float glower = (1f / 42.5f) * RndHelper.Mod(0.25f);
        main.startColor = color.SetAlpha(glower);
        main.scalingMode = ParticleSystemScalingMode.Shape;
        main.startSize = 20 * RndHelper.Mod(0.25f);
        main.loop = true;
        main.playOnAwake = false;

        ParticleSystem.ShapeModule shape = glow.shape;
        // With the shape module disabled, the particle spawns at the lamp's own position.
        shape.enabled = false;

        ParticleSystemRenderer renderer = GetComponent<ParticleSystemRenderer>();
        renderer.material = Singleton<SharedAssets>.Instance.fx.lampGlow;

        SetLightState(true);

        if (RndHelper.Bool(flickerChance))
        {
            // The spark effect is created only for lamps that will flicker.
            sparks = Instantiate(Singleton<SharedAssets>.Instance.fx.secretFX, transform.position, transform.rotation, transform);

            ParticleSystem[] parts = sparks.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in parts)
            {
                ParticleSystem.MainModule m = ps.main;
                // Each child system keeps its own alpha and takes only the lamp's RGB.
                m.startColor = color.SetAlpha(m.startColor.color.a);
            }

            LightFlicker lf = gameObject.AddComponent<LightFlicker>();
            // The parameters are passed in the order chanceOn, chanceOff, timeOff, timeOn,
            // matching LightFlicker.Init.
            lf.Init(UnityEngine.Random.Range(0.2f, 1f), UnityEngine.Random.Range(0.2f, 1f), UnityEngine.Random.Range(0.03f,0.3f), UnityEngine.Random.Range(0.03f, 0.3f), SetLightState);
        }
    }

    void SetLightState(bool isLightOn)
    {
        if (isLightOn)
        {
            light.color = color.SetAlpha(0);
            // When on, the material emits at eight times the lamp colour; when off, emission is
            // black.
            material.SetColor(ShaderHelper.EmissionColorID, color * 8);
            glow.Play();
            if (sparks)
            {
                // Sparks play only while the light is off and stop when it comes back on.
                sparks.Stop();
            }
        }
        else
        {
            light.color = Color.black;
            material.SetColor(ShaderHelper.EmissionColorID, Color.black);
            // Clearing removes the live glow particle at once, so the lamp goes dark immediately
            // rather than after the five-second particle lifetime.
            glow.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

            if (sparks)
            {
                sparks.Play();
            }
        }
    }

    void OnEnable()
    {
        // OnEnable already runs during AddComponent in Create, before Init has added the glow, so
        // the null check covers that first call.
        if (glow)
        {
            glow.Play();
        }
    }

    void OnDisable()
    {
        if (glow)
        {
            glow.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
}
