/*
 * Applies a chosen environment set to the scene. GenerateEnvironment stores the set, assigns the
 * skybox, turns the directional light and this object to random headings, spawns the set's effect
 * prefabs, applies the atmosphere and puts the set's lookup textures on the main camera. After
 * that, Update re-applies the set's atmosphere every frame to both lights, trilight ambient, the
 * sky shader, render fog, the camera's height fog, the wind zone and the occlusion tint. Each
 * scene object is found the first time it is read and then cached. UpdateMenuSkybox is a static,
 * lighter version for a given sky material and light.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityStandardAssets.ImageEffects;
using UnityStandardAssets.CinematicEffects;

public class EnvironmentGenerator : Singleton<EnvironmentGenerator>
{
    #region Lights
    /// <summary>
    /// Unity's null check also treats a destroyed light as missing, so after a scene change the
    /// light is looked up again.
    /// </summary>
    public Light DirectionalLight
    {
        get
        {
            // Function to lazy load the light
            if (!_directionalLight)
                _directionalLight = GameObject.Find("Directional Light").GetComponent<Light>();
            return _directionalLight;
        }
    }
    private Light _directionalLight;

    public Light SecondarylLight
    {
        get
        {
            // Function to lazy load the light
            if (!_secondaryLight)
                _secondaryLight = GameObject.Find("Secondary Light").GetComponent<Light>();
            return _secondaryLight;
        }
    }
    private Light _secondaryLight;
    #endregion// Lights

    #region Effects
    private AmplifyOcclusionEffect AmbientOcclusion
    {
        get
        {
            // Function to lazy load the occlusion effect
            if (!_ambientOcclusion)
                _ambientOcclusion = Camera.main.GetComponent<AmplifyOcclusionEffect>();
            return _ambientOcclusion;
        }
    }
    private AmplifyOcclusionEffect _ambientOcclusion;
    #endregion// Effects

    #region Components
    public WindZone WindZone
    {
        get
        {
            // Function to lazy load the WindZone
            if (!_windZone)
                _windZone = GetComponent<WindZone>();
            return _windZone;
        }
    }
    private WindZone _windZone;
    #endregion// Components

    public float FogIntensity
    {
        get { return _fogIntensity; }
        set { _fogIntensity = value; }
    }
    /// <summary>
    /// Multiplier on the atmosphere's fog density; 1 leaves it unchanged.
    /// </summary>
    private float _fogIntensity = 1.0f;

    private GlobalFog Fog
    {
        get
        {
            // Function to lazy load the fog
            if (!_fog)
                _fog = GameObject.Find("Player 1/Cameras").GetComponentInChildren<GlobalFog>(true);
            return _fog;
        }
    }
    private GlobalFog _fog;

    public AudioReverbZone wallReverb;

    public AudioReverbZone enviroReverb;

    public AudioReverbZone roomWallReverb;

    public AudioReverbZone roomReverb;

    private EnvironmentSet environment;
    private Atmosphere atmosphere;

    /// <summary>
    /// Set to 1.45 in ApplyAtmosphere and used there to scale ambient light, direct light and wind.
    /// </summary>
    private float roofMod;

    /// <summary>
    /// Re-applying every frame means edits to the environment's atmosphere show up live.
    /// </summary>
    private void Update()
    {
        UpdateAtmosphere();
    }

    #region Main
    public void GenerateEnvironment(EnvironmentSet environment)
    {
        this.environment = environment;

        RenderSettings.skybox = environment.sky;
        this.atmosphere = new Atmosphere();

        // Quick change to directional light
        this.DirectionalLight.transform.rotation *= Quaternion.Euler(new Vector3(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f));
        this.transform.rotation = Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f);

        // CreateFx and UpdateAtmosphere both read this.environment, so it must be stored first.
        CreateFx();

        // Applied here so the fog color is already set when it is copied to the chromatic
        // aberration below.
        UpdateAtmosphere();

        Camera.main.GetComponent<AmplifyColorBase>().LutTexture = environment.LUT;
        Camera.main.GetComponent<AmplifyColorBase>().LutBlendTexture = environment.backdropLUT;
        Camera.main.GetComponent<LensAberrations>().chromaticAberration.color = RenderSettings.fogColor;
    }

    private void ApplyAtmosphere(Atmosphere atmosphere)
    {
        // These should be unique for every level
        this.DirectionalLight.color = atmosphere.directionalLight;

        this.roofMod = 1.45f;
        // With roofMod 1.45 the ambient factor is 1 + 0.725 = 1.725, and the direct-light factor
        // below is 1 + 1.2325 = 2.2325.
        float ambientIntensity = atmosphere.secondaryIntensity * (1.0f + this.roofMod / 2.0f) * atmosphere.indoorBoost;
        float fogDensity = atmosphere.fogDensity;
        float intensity = atmosphere.directionalIntensity * (1.0f + this.roofMod * 0.85f);

        this.DirectionalLight.intensity = intensity;
        this.DirectionalLight.transform.rotation = Quaternion.Euler(new Vector3(atmosphere.directionalAngle, this.DirectionalLight.transform.eulerAngles.y, 0.0f));

        // Set the secondary light to the complementary color of the horizon color
        Color child_c = atmosphere.skyboxColorHorizon.Normalize();
        float c_r = 0.0f;
        float c_y = 0.0f;
        float c_v = 0.0f;
        Color.RGBToHSV(child_c, out c_r, out c_y, out c_v);
        // Turns the hue half way round the wheel in whole degrees: a hue of 0.1 (36°) becomes
        // 216°, stored back as 0.6.
        c_r = (Mathf.RoundToInt(c_r * 360.0f) + 180) % 360;
        Color horizonComp = Color.HSVToRGB(c_r / 360.0f, c_y, c_v);
        this.SecondarylLight.intensity = 1.2f;
        this.SecondarylLight.color = horizonComp;
        // Aims opposite the main light's heading, with no pitch.
        this.SecondarylLight.transform.rotation = Quaternion.Euler(0.0f, this.DirectionalLight.transform.eulerAngles.y + 180.0f, 0.0f);

        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = atmosphere.skyboxColorTop * ambientIntensity * 1.5f;
        // Dividing by the same 1.725 factor leaves the equator color scaled only by
        // secondaryIntensity × indoorBoost × 1.5.
        RenderSettings.ambientEquatorColor = atmosphere.skyboxColorHorizon * ambientIntensity * 1.5f / (1.0f + this.roofMod / 2.0f);
        RenderSettings.ambientGroundColor = atmosphere.skyboxColorBottom * ambientIntensity * 1.5f;

        environment.sky.SetVector("_SunVector", -this.DirectionalLight.transform.forward);
        environment.sky.SetColor("_Color1", atmosphere.skyboxColorTop);
        environment.sky.SetColor("_Color2", atmosphere.skyboxColorHorizon);
        environment.sky.SetColor("_Color3", atmosphere.skyboxColorBottom);
        // The sky shader gets six times the raw directional intensity, without the roofMod factor.
        environment.sky.SetFloat("_SunIntensity", atmosphere.directionalIntensity * 6.0f);
        environment.sky.SetFloat("_Intensity", atmosphere.secondaryIntensity);

        RenderSettings.fog = true;
        RenderSettings.fogDensity = fogDensity * this.FogIntensity;
        RenderSettings.fogColor = atmosphere.fogColor;

        // A fogHeight of exactly -1, the set's default, turns height fog off.
        if (this.environment.fogHeight != -1)
        {
            this.Fog.heightFog = true;
            this.Fog.height = this.environment.fogHeight;
            this.Fog.heightDensity = this.environment.fogHeightDensity;
        }
        else
        {
            this.Fog.heightFog = false;
        }

        this.Fog.startDistance = this.environment.fogStartDistance;

        // With roofMod 1.45 the wind factor is 1 − 1.16 = −0.16, so it is held at zero and no wind blows.
        float windAmount = atmosphere.windStrength * Mathf.Max(0.0f, 1.0f - this.roofMod * 0.8f);
        this.WindZone.windMain = windAmount;

        // The occlusion tint is half of the normalized top color.
        this.AmbientOcclusion.Tint = atmosphere.skyboxColorTop.Normalize() / 2.0f;
    }

    /// <summary>
    /// Unlike ApplyAtmosphere, it uses fixed ambient scales on normalized colors and leaves fog
    /// density, height fog, wind and the secondary light untouched.
    /// </summary>
    public static void UpdateMenuSkybox(Atmosphere atmosphere, Material sky, Light sun)
    {
        // These should be unique for every level
        sun.intensity = 0.5f;
        sun.color = atmosphere.fogColor.Normalize();

        // Use the atmosphere properties to modify the lighting, dirLight and fog color
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = atmosphere.skyboxColorTop.Normalize() * 0.45f;
        RenderSettings.ambientEquatorColor = atmosphere.skyboxColorHorizon.Normalize() * 0.6f;
        RenderSettings.ambientGroundColor = atmosphere.skyboxColorBottom.Normalize() * 0.2f;

        sky.SetVector("_SunVector", -sun.transform.forward);
        sky.SetColor("_Color1", atmosphere.skyboxColorTop);
        sky.SetColor("_Color2", atmosphere.skyboxColorHorizon);
        sky.SetColor("_Color3", atmosphere.skyboxColorBottom);
        sky.SetFloat("_SunIntensity", atmosphere.directionalIntensity * 6.0f);
        sky.SetFloat("_Intensity", atmosphere.secondaryIntensity);

        RenderSettings.fog = true;
        RenderSettings.fogColor = atmosphere.fogColor;
    }

    private void UpdateAtmosphere()
    {
        // Nothing is applied until GenerateEnvironment has stored a set.
        if (!this.environment)
            return;

        // Reads the set's atmosphere on every call, so changes to that object take effect on the
        // next frame.
        ApplyAtmosphere(this.environment.atmosphere);
    }
    #endregion// Main

    private void CreateFx()
    {
        foreach (GameObject prefab in this.environment.fxPrefabs)
        {
            // Each effect is placed at the world origin with its forward axis pointing up and no
            // parent.
            Quaternion rot = Quaternion.LookRotation(Vector3.up);
            GameObject gameObject = Instantiate(prefab, Vector3.zero, rot);
        }
    }
}
