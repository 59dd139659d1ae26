/*
 * Holds the perks still on offer, each at equal weight 1. It draws distinct random picks from them
 * and drops a perk once it is chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PerkPool
{
    public PerkPool(List<PerkData> perks)
    {
        foreach (var perk in perks)
        {
            this.perks.AddItem(perk, 1f);
        }
    }

    public List<PerkData> GetPerks(int count)
    {
        // The count is clamped so the draw loop ends: asking for 4 from a pool of 3 returns 3.
        count = Mathf.Min(count, perks.Count);
        var local = new WeightedList<PerkData>(perks);
        var getPerks = new List<PerkData>();
        while (getPerks.Count < count)
        {
            PerkData getPerk = local.GetRandomElement();
            local.RemoveItem(getPerk);
            getPerks.Add(getPerk);
        }
        return getPerks;
    }

    public void OnPerkSelected(PerkData p)
    {
        perks.RemoveItem(p);
    }

    private WeightedList<PerkData> perks = new WeightedList<PerkData>();
}
