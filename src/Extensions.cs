/*
 * Extension methods used across the game: random picks, vector NaN checks, particle-system color
 * and size setters, color math, a box collider's horizontal radius, suffix removal, a lazy
 * shuffle, and small list, array and set helpers. None of them keep state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods to extend functionality to existing classes 
/// </summary>
public static class Extensions
{
    #region Array
    public static T GetRandomElement<T>(this List<T> list)
    {
        // An empty list returns default(T), such as null, instead of throwing, and the int
        // Random.Range excludes its maximum, so the index stays below Count.
        if(list.Count == 0)
        {
            return default(T);
        }

        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static T GetRandomElement<T>(this T[] array)
    {
        if(array.Length == 0)
        {
            return default(T);
        }

        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    /// <summary>
    /// Adds to an existing count or starts a new entry, so adding 3 and then 2 for one key leaves
    /// 5.
    /// </summary>
    public static void AddValue<T>(this Dictionary<T, int> dict, T key, int value)
    {
        if (dict.ContainsKey(key))
            dict[key] += value;
        else
            dict.Add(key, value);
    }
    #endregion

    #region Vector
    public static bool IsNaN(this Vector3 v)
    {
        if (float.IsNaN(v.x))
            return true;

        if (float.IsNaN(v.y))
            return true;

        if (float.IsNaN(v.z))
            return true;

        return false;
    }

    /// <summary>
    /// The receiver is ignored. It only allows calls like v.NaN(), which give a vector that IsNaN
    /// reports as NaN.
    /// </summary>
    public static Vector3 NaN(this Vector3 v)
    {
        return new Vector3(float.NaN, float.NaN, float.NaN);
    }
    #endregion

    #region Particle System
    public static Color SetAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    public static void SetColor(this ParticleSystem ps, Color color, bool preserveAlpha)
    {
        ParticleSystem.MainModule main = ps.main;
        if (preserveAlpha)
        {
            main.startColor = color.SetAlpha(main.startColor.color.a);
        }
        else
        {
            main.startColor = color;
        }
    }

    public static void SetSizeOverLifetime(this ParticleSystem ps, float startSize, float endSize)
    {
        // Module getters return structs that write through to the particle system, but the
        // MinMaxCurve is a plain copy, so it is assigned back afterwards.
        var sol = ps.sizeOverLifetime;
        sol.enabled = true;
        var curve = sol.size;
        // Size changes linearly from startSize at birth to endSize at death, with lifetime
        // normalized to 0..1.
        curve.curve = new AnimationCurve(new Keyframe(0, startSize), new Keyframe(1, endSize));
        sol.size = curve;
    }

    public static void SetColorOverLifetime(this ParticleSystem ps, Color startColor, Color endColor, float startAlpha, float endAlpha)
    {
        ParticleSystem.ColorOverLifetimeModule mod = ps.colorOverLifetime;
        var grad = mod.color;
        GradientColorKey[] colorKeys = new GradientColorKey[]
        {
            new GradientColorKey(startColor, 0),
            new GradientColorKey(endColor, 1)
        };

        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[]
        {
            new GradientAlphaKey(startAlpha, 0),
            new GradientAlphaKey(endAlpha, 1)
        };
        Gradient gradient = new Gradient();
        gradient.SetKeys(colorKeys, alphaKeys);
        grad.gradient = gradient;

        // The mode must be Gradient for the two-key gradient to apply, and the edited copy is
        // written back before the module is enabled.
        grad.mode = ParticleSystemGradientMode.Gradient;
        mod.color = grad;
        mod.enabled = true;
    }
    #endregion

    #region Color
    public static float Magnitude(this Color c)
    {
        Vector3 v = new Vector3(c.r, c.g, c.b);
        return v.magnitude;
    }
    #endregion

    #region Component
    public static float GetPlanarRadius(this BoxCollider collider, bool useWorldSpaceScale)
    {
        Vector3 size = collider.size;
        if(useWorldSpaceScale)
            size = Vector3.Scale(collider.transform.localScale, size);

        // Only x and z count. An unscaled size of (2, 5, 4) gives a diameter of 4 and a radius of
        // 2, and scaling uses localScale alone.
        float diameter = Mathf.Max(size.x, size.z);

        float radius = diameter / 2f;
        return radius;
    }
    #endregion

    #region String
    public static string RemoveSuffix(this string value, string suffix)
    {
        if (value.EndsWith(suffix))
        {
            // Example: "shot.prefab" with suffix ".prefab" gives "shot", and a string without the
            // suffix comes back unchanged.
            return value.Substring(0, value.Length - suffix.Length);
        }
        return value;

    }
    #endregion

    #region IEnumerable
    /// <summary>
    /// Runs Fisher-Yates lazily. The source is copied on first enumeration, each step yields a
    /// random slot among the first i + 1 and moves the last unpicked item into it, so every element
    /// comes out once.
    /// </summary>
    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
    {
        System.Random rng = new System.Random();
        T[] copy = source.ToArray();
        for (int i = copy.Length - 1; i >= 0; i--)
        {
            int index = rng.Next(i + 1);
            // Not done in case we break...
            yield return copy[index];
            copy[index] = copy[i];
        }
    }
    #endregion

    #region List
    public static List<T> Switch<T>(this List<T> source, int index1, int index2)
    {
        // Swaps into a copy and leaves source untouched; an out-of-range index throws.
        List<T> newList = new List<T>(source);
        T x = source[index1];
        T y = source[index2];

        newList[index1] = y;
        newList[index2] = x;

        return newList;
    }
    #endregion

    #region Misc
    public static void Clear<T>(this T[] array)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = default(T);
        }
    }

    public static bool AddIfDoesNotContain<T>(this HashSet<T> hashset, T item)
    {
        if(hashset.Contains(item) == false)
        {
            hashset.Add(item);
            return true;
        }

        return false;
    }

    public static Color Normalize(this Color color)
    {
        // Scales RGB to unit length and sets alpha to 1; black stays black because Unity
        // normalizes a zero vector to zero.
        Vector3 normalized = new Vector3(color.r, color.g, color.b).normalized;
        return new Color(normalized.x, normalized.y, normalized.z);
    }

    public static Color Desaturate(this Color color, float desaturation)
    {
        // Mixes toward a weighted gray: desaturation 0 keeps the color and 1 gives gray. Red (1,
        // 0, 0) at 0.5 gives gray 0.3 and the result (0.65, 0.15, 0.15).
        float gray = 0.3f * color.r + 0.59f * color.g + 0.11f * color.b;

        var r = gray * desaturation + color.r * (1 - desaturation);
        var g = gray * desaturation + color.g * (1 - desaturation);
        var b = gray * desaturation + color.b * (1 - desaturation);
        return new Color(r, g, b, color.a);
    }

    #endregion
}
