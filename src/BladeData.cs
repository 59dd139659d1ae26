/*
 * Asset settings for a Blade: its mesh, spin axis weighting and peak spin rate.
 */
using UnityEngine;

[CreateAssetMenu]
public class BladeData : ScriptableObject
{
    public MeshData model;
    public Vector3 spinDir;
    public float spinRate;
}
