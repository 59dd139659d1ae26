/*
 * Get draws a random entry and removes it, so each entry is drawn at most once; Create copies a
 * template's list into a new instance, so draws leave the template's list untouched.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class ShipPool : ScriptableObject
{
    [SerializeField]
    private List<ShipData> ships = new List<ShipData>();

    public int Count { get { return ships.Count; } }

    public static ShipPool Create(ShipPool prefab)
    {
        var instance = ScriptableObject.CreateInstance<ShipPool>();
        instance.ships = new List<ShipData>(prefab.ships);
        return instance;
    }

    public List<ShipData> GetShips()
    {
        return new List<ShipData>(ships);
    }

    public ShipData Get()
    {
        var ship = ships.GetRandomElement();
        ships.Remove(ship);

        return ship;
    }
}
