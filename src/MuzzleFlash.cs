/*
 * Data asset holding flare and muzzle materials with lifetime, size and decay values for a muzzle
 * flash.
 */
using UnityEngine;

[CreateAssetMenu]
public class MuzzleFlash : ScriptableObject
{
    public Material flareMaterial;
    public Material muzzleMaterial;
    public float lifetime;
    public float size;
    public float decay;
}
