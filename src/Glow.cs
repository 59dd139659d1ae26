/*
 * Data asset pairing a material with an alpha value limited to 0–255 in the Inspector.
 */
using UnityEngine;

[CreateAssetMenu]
public class Glow : ScriptableObject
{
    public Material material;
    [Range(0, 255)]
    public float alpha;
}
