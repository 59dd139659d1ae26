/*
 * Asset that pairs a material with a mesh; Map.Create receives it as data.
 */
using UnityEngine;

[CreateAssetMenu]
public class MapData : ScriptableObject
{
    public Material material;
    public Mesh mesh;
}
