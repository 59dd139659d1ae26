/*
 * A singleton component holding one set of game modifier values. GameModifierParams groups drop
 * rates, enemy projectile speed and per-tech power bonuses, and Add merges another set into it
 * field by field.
 */
using System;
using UnityEngine;

public class GameModifier : Singleton<GameModifier>
{
    public GameModifierParams modifiers = new GameModifierParams();
}

[System.Serializable]
public class GameModifierParams
{
    public float ammoDropRate;
    public float shieldDropRate;
    public float hullDropRate;
    public float currencyDropRate;
    public float weaponDropRate;
    public float enemyProjectileSpeed;
    public int energyPowerBonus;
    public int kineticPowerBonus;
    public int exoticPowerBonus;
    public int munitionPowerBonus;
    public int explosivePowerBonus;
    public int antimatterPowerBonus;

    /// <summary>
    /// Sums each field in place, so applying several sets stacks them; for example, ammoDropRate
    /// 0.1 plus 0.05 becomes 0.15. Nothing is clamped, and p must not be null.
    /// </summary>
    public void Add(GameModifierParams p)
    {
        ammoDropRate               += p.ammoDropRate;
        shieldDropRate             += p.shieldDropRate;
        hullDropRate               += p.hullDropRate;
        currencyDropRate           += p.currencyDropRate;
        weaponDropRate             += p.weaponDropRate;
        enemyProjectileSpeed       += p.enemyProjectileSpeed;
        energyPowerBonus           += p.energyPowerBonus;
        kineticPowerBonus          += p.kineticPowerBonus;
        exoticPowerBonus           += p.exoticPowerBonus;
        munitionPowerBonus         += p.munitionPowerBonus;
        explosivePowerBonus        += p.explosivePowerBonus;
        antimatterPowerBonus       += p.antimatterPowerBonus;
    }
}
