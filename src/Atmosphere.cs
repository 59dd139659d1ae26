/*
 * Holds one set of sky, fog, wind and lighting values, serialized so it can be edited inline, and
 * can overwrite itself with a blend of two other sets.
 */
using System;
using UnityEngine;

[Serializable]
public class Atmosphere
{
    /// <summary>
    /// Colors show alpha and accept HDR values, with brightness limited to 0–8 in the picker.
    /// </summary>
    [ColorUsage(true, true, 0, 8f, 0.125f, 3)]
    public Color skyboxColorTop;

    [ColorUsage(true, true, 0, 8f, 0.125f, 3)]
    public Color skyboxColorHorizon;

    [ColorUsage(true, true, 0, 8f, 0.125f, 3)]
    public Color skyboxColorBottom;

    public Color fogColor;

    public float fogDensity;

    public float windStrength;

    public Color directionalLight;

    public float directionalAngle;

    public float directionalIntensity;

    public float secondaryIntensity;

    /// <summary>
    /// Starts at 1, a neutral multiplier on ambient light.
    /// </summary>
    public float indoorBoost = 1.0f;

    // Lerp between two atmospheres into this one
    public void Lerp(Atmosphere from, Atmosphere to, float t)
    {
        skyboxColorTop = from.skyboxColorTop * (1.0f - t) + (to.skyboxColorTop * t);
        skyboxColorHorizon = from.skyboxColorHorizon * (1.0f - t) + (to.skyboxColorHorizon * t);
        skyboxColorBottom = from.skyboxColorBottom * (1.0f - t) + (to.skyboxColorBottom * t);
        fogColor = from.fogColor * (1.0f - t) + (to.fogColor * t);
        fogDensity = from.fogDensity * (1.0f - t) + (to.fogDensity * t);
        directionalLight = from.directionalLight * (1.0f - t) + (to.directionalLight * t);
        directionalAngle = from.directionalAngle * (1.0f - t) + (to.directionalAngle * t);
        directionalIntensity = from.directionalIntensity * (1.0f - t) + (to.directionalIntensity * t);
        secondaryIntensity = from.secondaryIntensity * (1.0f - t) + (to.secondaryIntensity * t);
    }
}
