/*
 * Asset settings for a gravity well: radius, lifetime and colour values.
 */
using UnityEngine;

[CreateAssetMenu]
public class GravityWellData : ScriptableObject
{
    public FloatValue radius;
    public FloatValue lifetime;
    public SColor color;
}
