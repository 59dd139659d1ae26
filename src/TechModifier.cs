/*
 * Holds seven damage-type bonus fractions that can be stacked, unstacked and turned into display
 * text. Add and Subtract change the struct field by field in place, so because it is a value type
 * they must be called on a stored variable, not on a copy. GetBonusStrings makes one line per
 * positive field scaled by level, while GetUpgradeStrings compares a ship's current modifier with
 * the upgraded value.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public struct TechModifier
{
    public float energyDamage;
    public float kineticDamage;
    public float exoticDamage;
    public float munitionDamage;
    public float explosiveDamage;
    public float antimatterDamage;
    public float biotechDamage;

    /// <summary>
    /// Subtract with the same modifier undoes this, so the two must be paired to keep totals
    /// correct.
    /// </summary>
    public void Add(TechModifier m)
    {
        this.energyDamage += m.energyDamage;
        this.kineticDamage += m.kineticDamage;
        this.exoticDamage += m.exoticDamage;
        this.munitionDamage += m.munitionDamage;
        this.explosiveDamage += m.explosiveDamage;
        this.antimatterDamage += m.antimatterDamage;
        this.biotechDamage += m.biotechDamage;
    }

    public void Subtract(TechModifier m)
    {
        this.energyDamage -= m.energyDamage;
        this.kineticDamage -= m.kineticDamage;
        this.exoticDamage -= m.exoticDamage;
        this.munitionDamage -= m.munitionDamage;
        this.explosiveDamage -= m.explosiveDamage;
        this.antimatterDamage -= m.antimatterDamage;
        this.biotechDamage -= m.biotechDamage;
    }

    /// <summary>
    /// Only positive fields make a line; zero or negative ones are skipped, and the output order is
    /// fixed with exotic first.
    /// </summary>
    public List<string> GetBonusStrings(int level = 1)
    {
        var result = new List<string>();
        if (this.exoticDamage > 0)
        {
            result.Add(ShipModifier.GetBonusString(this.exoticDamage * level, true, "tagExoticDamage"));
        }
        if (this.energyDamage > 0)
        {
            result.Add(ShipModifier.GetBonusString(this.energyDamage * level, true, "tagEnergyDamage"));
        }
        if (this.kineticDamage > 0)
        {
            result.Add(ShipModifier.GetBonusString(this.kineticDamage * level, true, "tagKineticDamage"));
        }
        if (this.munitionDamage > 0)
        {
            result.Add(ShipModifier.GetBonusString(this.munitionDamage * level, true, "tagMunitionDamage"));
        }
        if (this.explosiveDamage > 0)
        {
            result.Add(ShipModifier.GetBonusString(this.explosiveDamage * level, true, "tagExplosiveDamage"));
        }
        if (this.antimatterDamage > 0)
        {
            result.Add(ShipModifier.GetBonusString(this.antimatterDamage * level, true, "tagAntimatterDamage"));
        }
        if (this.biotechDamage > 0)
        {
            result.Add(ShipModifier.GetBonusString(this.biotechDamage * level, true, "tagBiotechDamage"));
        }
        return result;
    }

    /// <summary>
    /// Only the exotic and energy fields are compared here; other damage types make no line even
    /// when positive.
    /// </summary>
    public List<string> GetUpgradeStrings(int level, Ship ship)
    {
        var result = new List<string>();
        if (this.exoticDamage > 0)
        {
            // Example: ship exotic 0.2 and this 0.1 at level 2 give x = 120 and y = round(120 ×
            // 1.2) = 144.
            var x = Mathf.RoundToInt((1f + ship.TechModifier.exoticDamage) * 100f);
            var y = Mathf.RoundToInt(x * (1f + this.exoticDamage * level));
            result.Add(ShipModifier.GetUpgradeString(x, y, "tagExoticDamage"));
        }
        if (this.energyDamage > 0)
        {
            var x = Mathf.RoundToInt((1f + ship.TechModifier.energyDamage) * 100f);
            var y = Mathf.RoundToInt(x * (1f + this.energyDamage * level));
            result.Add(ShipModifier.GetUpgradeString(x, y, "tagEnergyDamage"));
        }
        return result;
    }
}
