/*
 * A perk asset holding a localized name, a description, an icon and three modifiers that are
 * applied to a ship together and report their bonuses together.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PerkData : ScriptableObject
{

    public string tagName;
    public string tagDescription;
    public Sprite symbol;

    public ShipModifier shipModifier;
    public TechModifier techModifier;
    public WeaponModifier weaponModifier;

    public const int perksPerLevel = 4;

    public string GetName()
    {
        return StringPool.Instance.Get("Equipment", tagName);
    }

    public void Apply(Ship ship)
    {
        ship.AddShipModifier(shipModifier);
        ship.AddTechModifier(techModifier);
        ship.AddWeaponModifier(weaponModifier);
    }

    /// <summary>
    /// Bonus lines come in a fixed order: ship lines first, then tech, then weapon, all for the
    /// given level.
    /// </summary>
    public List<string> GetBonusStrings(int level)
    {
        var list = new List<string>();
        list.AddRange(shipModifier.GetBonusStrings(level));
        list.AddRange(techModifier.GetBonusStrings(level));
        list.AddRange(weaponModifier.GetBonusStrings(level));
        return list;
    }
}
