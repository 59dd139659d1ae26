/*
 * Data asset describing an impact: a sound name, sizes for explosion, ring, corona, flash and
 * shockwave, screen shake, sparks, and whether debris appears.
 */
using UnityEngine;

[CreateAssetMenu]
public class ImpactData : ScriptableObject
{
    public string impactSound;

    public float explosionSize;
    public Ring ring;
    public float ringSize;
    public FXCorona.Types coronaType;
    public float coronaSize;
    public float flashSize;
    public float screenShake;
    /// <summary>
    /// As a constant, this offset is not serialized and is the same for every asset.
    /// </summary>
    public const float surfaceOffset = 0.2f;
    public bool debris;
    public float shockwaveSize;

    public Sparks sparks;
    public int sparkCount;
}
