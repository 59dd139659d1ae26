/*
 * Color pair asset for a ship; Create builds a new runtime instance from a primary and an fx
 * color.
 */
using UnityEngine;

[CreateAssetMenu]
public class ShipColors : ScriptableObject
{
    public SColor fx;
    public SColor primary;

    public static ShipColors Create(SColor primary, SColor fx)
    {
        var prefab = ScriptableObject.CreateInstance<ShipColors>();
        prefab.primary = primary;
        prefab.fx = fx;
        return prefab;
    }
}
