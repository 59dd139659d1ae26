/*
 * Additive set of ship stat modifiers. Add and Subtract apply another modifier field by field, so
 * adding and later subtracting the same one returns each field to its earlier value, up to float
 * rounding. GetBonusStrings turns the positive fields into localized lines through GetBonusString,
 * and GetUpgradeString builds a from-to sentence. As a struct it is copied on assignment, so Add
 * and Subtract change only the variable they are called on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct ShipModifier
{
	public float moveSpeed;
	public float moveDecell;
	public float turnSpeed;
	public float turnAccell;
	public float turnDecell;
	public float maxHullMod;
	public float maxHullBonus;
	public float maxEnergyMod;
	public float maxEnergyBonus;
	public float energyRegenRateMod;
	public float energyRegenRateBonus;

	public float hullPickupMod;
	public float dataPickupMod;
    public float creditPickupMod;

	public float orbitorAmmoMod;
	/// <summary>
	/// The only integer field; it stays whole through Add, Subtract and level scaling.
	/// </summary>
	public int maxOrbitorCount;
    public float matterOnKill;

	public float afterburnCostReduction;
	public float pickupAttractionRadius;

    public float weightReduction;

    /// <summary>
    /// Sums every field of other into this one, the int orbitor count included; other is a copy and
    /// is left unchanged.
    /// </summary>
    public void Add(ShipModifier other)
    {
        moveSpeed += other.moveSpeed;
        moveDecell += other.moveDecell;
        turnSpeed += other.turnSpeed;
        turnAccell += other.turnAccell;
        turnDecell += other.turnDecell;

        maxHullMod += other.maxHullMod;
        maxHullBonus += other.maxHullBonus;

        maxEnergyMod += other.maxEnergyMod;
        maxEnergyBonus += other.maxEnergyBonus;
        energyRegenRateMod += other.energyRegenRateMod;
        energyRegenRateBonus += other.energyRegenRateBonus;

        hullPickupMod += other.hullPickupMod;
        dataPickupMod += other.dataPickupMod;
        creditPickupMod += other.creditPickupMod;

        orbitorAmmoMod += other.orbitorAmmoMod;
        matterOnKill += other.matterOnKill;

        afterburnCostReduction += other.afterburnCostReduction;
        pickupAttractionRadius += other.pickupAttractionRadius;

        maxOrbitorCount += other.maxOrbitorCount;

        weightReduction += other.weightReduction;
    }

    /// <summary>
    /// Exact mirror of Add: subtracting a modifier that was added earlier restores each field, so
    /// stacked modifiers can be removed in any order.
    /// </summary>
    public void Subtract(ShipModifier other)
    {
        moveSpeed -= other.moveSpeed;
        moveDecell -= other.moveDecell;
        turnSpeed -= other.turnSpeed;
        turnAccell -= other.turnAccell;
        turnDecell -= other.turnDecell;

        maxHullMod -= other.maxHullMod;
        maxHullBonus -= other.maxHullBonus;

        maxEnergyMod -= other.maxEnergyMod;
        maxEnergyBonus -= other.maxEnergyBonus;
        energyRegenRateMod -= other.energyRegenRateMod;
        energyRegenRateBonus -= other.energyRegenRateBonus;

        hullPickupMod -= other.hullPickupMod;
        dataPickupMod -= other.dataPickupMod;
        creditPickupMod -= other.creditPickupMod;

        orbitorAmmoMod -= other.orbitorAmmoMod;
        matterOnKill -= other.matterOnKill;

        afterburnCostReduction -= other.afterburnCostReduction;
        pickupAttractionRadius -= other.pickupAttractionRadius;

        maxOrbitorCount -= other.maxOrbitorCount;

        weightReduction -= other.weightReduction;
    }

    /// <summary>
    /// Lists one line for each field above zero, in this fixed order, with the value multiplied by
    /// level; zero and negative fields are skipped, and moveDecell, turnAccell, turnDecell,
    /// maxEnergyBonus, energyRegenRateBonus and orbitorAmmoMod are never listed. Example:
    /// maxHullMod 0.1 at level 3 gives 0.3, shown as "+30%" and the localized text.
    /// </summary>
    public List<string> GetBonusStrings(int level = 1)
    {
        List<string> bonusStrings = new List<string>();

        // Both hull fields share one text tag: the Bonus field is shown as a flat number, the Mod
        // field as a percentage.
        if (maxHullBonus > 0) { bonusStrings.Add(GetBonusString(maxHullBonus * level, false, "tagMaxHull")); }
        if (maxHullMod > 0) { bonusStrings.Add(GetBonusString(maxHullMod * level, true, "tagMaxHull")); }
        if (hullPickupMod > 0) { bonusStrings.Add(GetBonusString(hullPickupMod * level, true, "tagHullPickup")); }
        if (dataPickupMod > 0) { bonusStrings.Add(GetBonusString(dataPickupMod * level, true, "tagDataPickup")); }
        if (creditPickupMod > 0) { bonusStrings.Add(GetBonusString(creditPickupMod * level, true, "tagCreditPickup")); }

        if (moveSpeed > 0) { bonusStrings.Add(GetBonusString(moveSpeed * level, true, "tagMoveSpeed")); }
        if (turnSpeed > 0) { bonusStrings.Add(GetBonusString(turnSpeed * level, true, "tagTurnSpeed")); }
        if (maxEnergyMod > 0) { bonusStrings.Add(GetBonusString(maxEnergyMod * level, true, "tagMaxEnergy")); }
        if (energyRegenRateMod > 0) { bonusStrings.Add(GetBonusString(energyRegenRateMod * level, true, "tagEnergyRegen")); }

        if (matterOnKill > 0) { bonusStrings.Add(GetBonusString(matterOnKill * level, true, "tagMatterOnKill")); }
        if (afterburnCostReduction > 0) { bonusStrings.Add(GetBonusString(afterburnCostReduction * level, true, "tagAfterburnCostReduction")); }
        if (pickupAttractionRadius > 0) { bonusStrings.Add(GetBonusString(pickupAttractionRadius * level, true, "tagPickupAttractionRadius")); }
        if (maxOrbitorCount > 0) { bonusStrings.Add(GetBonusString(maxOrbitorCount * level, false, "tagMaxOrbitorCount")); }
        if (weightReduction > 0) { bonusStrings.Add(GetBonusString(weightReduction * level, true, "tagWeightReduction")); }

        return bonusStrings;
    }

    /// <summary>
    /// Builds "sign number[%] [prefix text] tag text", fetching both texts from the "UI" table of
    /// the StringPool. Example: 0.25 as a percentage becomes 25, giving "+25% " followed by the
    /// text for tag.
    /// </summary>
    public static string GetBonusString(float value, bool isPercentage, string tag, string prefix = "")
    {
        // Zero yields an empty string instead of "+0".
        if (value == 0) { return string.Empty; }

        var sb = new System.Text.StringBuilder();
        var sign = value > 0 ? "+" : "-";

        // Percentages arrive as fractions, so 0.05 is shown as 5; rounding then drops decimals,
        // e.g. 0.123 shows as 12.
        if (isPercentage) { value *= 100; }

        var valueInt = Mathf.RoundToInt(value);
        var text = Singleton<StringPool>.Instance.Get("UI", tag);

        sb.Append(sign);
        sb.Append(valueInt);
        if (isPercentage) { sb.Append("%"); }

        sb.Append(" ");

        // A non-empty prefix is itself a "UI" table key whose text goes between the number and the
        // tag text.
        if(prefix.Length > 0)
        {
            sb.Append(Singleton<StringPool>.Instance.Get("UI", prefix));
            sb.Append(" ");
        }

        sb.Append(text);

        return sb.ToString();
    }

    /// <summary>
    /// Writes "increase or reduce, prefix, from before%, to after%" with each word looked up in the
    /// "UI" table; before and after are appended as given, already in percent. Equal values take
    /// the reduce wording, as only before &lt; after selects increase.
    /// </summary>
    public static string GetUpgradeString(int before, int after, string prefix)
    {
        var sb = new System.Text.StringBuilder();

        if (before < after) { sb.Append(Singleton<StringPool>.Instance.Get("UI", "tagIncrease")); }
        else { sb.Append(Singleton<StringPool>.Instance.Get("UI", "tagReduces")); }

        sb.Append(" ");

        sb.Append(Singleton<StringPool>.Instance.Get("UI", prefix));

        sb.Append(" ");
        sb.Append(Singleton<StringPool>.Instance.Get("UI", "tagFrom"));
        sb.Append(" ");
        sb.Append(before);
        sb.Append("%");

        sb.Append(" ");
        sb.Append(Singleton<StringPool>.Instance.Get("UI", "tagTo"));
        sb.Append(" ");
        sb.Append(after);
        sb.Append("%");

        return sb.ToString();
    }
}
