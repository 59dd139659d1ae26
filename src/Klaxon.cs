/*
 * Drives an alarm lamp through SetState. Turning it on enables the child lights, plays a looping
 * 3D alarm clip, lowers the lamp to local height 0 with a red glow and particles, and spins the
 * lamp each frame. Turning it off reverses all of that. Start caches the lights and their first
 * intensity, then switches to the off state.
 */
using UnityEngine;
using UnityEngine.Audio;
using DarkTonic.MasterAudio;

public class Klaxon : MonoBehaviour
{
    #region Members
    [SerializeField]
    private AudioClip alarmSound;

    [SerializeField]
    private AudioMixerGroup mixer;

    [SerializeField]
    private GameObject lamp;
    /// <summary>
    /// Spin speed of the lamp in degrees per second.
    /// </summary>
    private const float rotationRate = 270.0f;

    private Light[] lights;
    private float c_lightIntensity;

    private AudioSource audio;

    private Material lampMaterial;
    private Vector3 c_lampOffset;

    private ParticleSystem lampGlow;
    #endregion// Members

    #region Core
    private void Awake()
    {
        #region Audio Config
        // The clip is heard at full volume within 10 units and fades linearly to silence at 50; it
        // loops and starts only from SetState.
        this.audio = this.gameObject.AddComponent<AudioSource>();
        this.audio.clip = this.alarmSound;
        this.audio.volume = 0.6f;
        this.audio.spatialBlend = 1.0f;
        this.audio.minDistance = 10.0f;
        this.audio.maxDistance = 50.0f;
        this.audio.dopplerLevel = 0.0f;
        this.audio.pitch = 1.0f;
        this.audio.loop = true;
        this.audio.playOnAwake = false;
        this.audio.rolloffMode = AudioRolloffMode.Linear;
        this.audio.outputAudioMixerGroup = this.mixer;
        #endregion// Audio Config

        // Restyled from the current level's room environment when it wakes.
        RScenery.UpdateMaterial(this.gameObject, Composer.Level.environment.roomEnv, 1.0f);

        this.lampMaterial = this.lamp.GetComponent<MeshRenderer>().material;
        this.c_lampOffset = this.lamp.transform.localPosition;
        this.lampGlow = this.lamp.GetComponentInChildren<ParticleSystem>();
    }

    private void Start()
    {
        this.lights = this.GetComponentsInChildren<Light>();
        // Every light is restored to the first light's intensity when switched on.
        this.c_lightIntensity = this.lights[0].intensity;

        // Also disables this component, so the spin in Update runs only while active, and plays
        // the deactivate sound once.
        SetState(false);
    }

    private void Update()
    {
        this.lamp.transform.Rotate(Vector3.up, rotationRate * Time.deltaTime, Space.Self);
    }
    #endregion// Core

    public void SetState(bool isActive)
    {
        this.enabled = isActive;

        foreach (Light l in this.lights)
        {
            l.enabled = isActive;
            l.intensity = (!isActive) ? 0.0f : c_lightIntensity;
        }

        if (isActive)
            this.audio.Play();
        else
            this.audio.Stop();

        // Cancels any lamp move still running so the raise and lower tweens cannot overlap.
        LeanTween.cancel(this.lamp);
        if (isActive)
        {
            // Emission is red at double strength.
            this.lampMaterial.SetColor(ShaderHelper.EmissionColorID, Color.red * 2.0f);
            var t = LeanTween.moveLocalY(this.lamp, 0.0f, 0.35f);
            t.setEaseInCubic();
            this.lampGlow.Play();

            MasterAudio.PlaySound3DAtTransformAndForget("Alarm Activate", this.transform);
        }
        else
        {
            this.lampMaterial.SetColor(ShaderHelper.EmissionColorID, Color.black);
            // Returns the lamp to the local height saved in Awake.
            var t = LeanTween.moveLocalY(this.lamp, this.c_lampOffset.y, 0.35f);
            t.setEaseInCubic();
            this.lampGlow.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            MasterAudio.PlaySound3DAtTransformAndForget("Alarm Deactivate", this.transform);
        }
    }
}
