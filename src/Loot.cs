/*
 * Turns ships and secret spots into loot, and can give ships orbitors. CreateDrops is the main
 * path. It first emits the ship's own drops, then branches on ship class: players shed their
 * weapons and orbitors, structures with a positive drop value spray data or credits or yield one
 * random weapon or upgrade, and other ships roll for hull, weapons, keys, orbitors and a data
 * spray. Most chances are class-based rate constants multiplied together and then passed to a
 * single RndHelper.Bool roll. Unique items are checked against, and then recorded in, the current
 * level's dropped-pickup list through Composer.Level, so the paths that check it skip an item
 * already recorded there.
 */
using System.Collections.Generic;
using UnityEngine;
using TALSALIX;


public class Loot : Singleton<Loot>
{
    //-------------------------------------------------
    #region Public - Properties.
    public BonusData dataSmallPrefab;
    /// <summary>
    /// Data size tiers. GetDataPrefab compares an amount against each tier's bonusValue from the
    /// super tier down, so their values must rise from small to super for every tier to be
    /// reachable.
    /// </summary>
    public BonusData dataMediumPrefab;
    public BonusData dataLargePrefab;
    public BonusData dataSuperPrefab;
    
    public BonusData hullSmallPrefab;
    public BonusData fuelSmallPrefab;
    public BonusData ammoSmallPrefab;
    public BonusData energySmallPrefab;
    public BonusData creditsSmallPrefab;
    public BonusData creditsLargePrefab;

    /// <summary>
    /// Used twice here: it is attached to ships in AddOrbitors, and it is dropped as a pickup for
    /// each orbitor a player carries.
    /// </summary>
    public OrbitorData orbitorPrefab;
    public KeyData keyBarricadePrefab;
    public KeyData keyTeleportPrefab;
    public KeyData keyDoorPrefab;
    public BonusData keyCachePrefab;

    public BonusData powerPrefab;
    #endregion


    //-------------------------------------------------
    #region Private - Globals.
    // - DROP TYPES - //
    // - HULL DROPS
    private const float hullDropRate = 0.125f;

    // - ENERGY DROPS
    private const float energyDroprate = 0.25f;

    // - WEAPON DROPS
    private const float commonWeaponDroprate = 0.035f;
    /// <summary>
    /// Ship-class multipliers for DropWeapon, applied on top of primaryDroprate or
    /// secondaryDroprate. For example, a primary from an elite starts at 0.5 × 0.15 = 0.075 before
    /// the level penalty.
    /// </summary>
    private const float eliteWeaponDroprate = 0.15f;
    private const float bossWeaponDroprate = 0.35f;
    private const float rivalWeaponDroprate = 0.45f;    

    // - CONSUMABLE DROPS
    private const float commonConsumableDroprate = 0.005f;
    private const float eliteConsumableDroprate = 0.025f;
    private const float bossConsumableDroprate = 0.125f;
    private const float rivalConsumableDroprate = 0.25f;

    // - CREDITS DROPS
    private const float commonCreditsDroprate = 0f;
    private const float eliteCreditsDroprate = 0f;
    private const float bossCreditsDroprate = 0f;
    private const float rivalCreditsDroprate = 1f;

    // - DRONE DROPS
    private const float commonDroneSpawnRate = 0.005f;
    private const float eliteDroneSpawnRate = 0.025f;
    private const float bossDroneSpawnRate = 0.1f;
    private const float rivalDroneSpawnRate = 0.20f;

    // - DRIVE DROPS
    private const float commonDriveDroprate = 0.005f;
    private const float eliteDriveDroprate = 0.025f;
    private const float bossDriveDroprate = 0.125f;
    private const float rivalDriveDroprate = 0.25f;

    // - UPGRADE DROPS
    private const float commonUpgradeDroprate = 0.005f;
    private const float eliteUpgradeDroprate = 0.025f;
    private const float bossUpgradeDroprate = 0.125f;
    private const float rivalUpgradeDroprate = 0.25f;

    /// <summary>
    /// Weapon-class base rates for DropWeapon. A secondary keeps the full ship-class rate, and a
    /// primary gets half of it.
    /// </summary>
    private const float primaryDroprate = 0.5f;
    private const float secondaryDroprate = 1f;
    private const float upgradeDroprate = 0.1f;


    // - ORBITORS
    private const float orbitorBaseWeight = 0.03f;
    /// <summary>
    /// Separate chances for the first to fourth orbitor, rolled only after a ship passes the
    /// orbitorWeight gate in AddOrbitors.
    /// </summary>
    private static readonly float[] orbitorWeights = { 1f, 0.3f, 0.1f, 0.05f };
    #endregion


    //-------------------------------------------------
    #region Public - General Methods.
    public void AddOrbitors(Ship ship)
    {
        // The gate chance scales with ship class: 0.03 for common and any unlisted class, 0.06 for
        // elite, 0.09 for rival and 0.12 for boss.
        float orbitorWeight = orbitorBaseWeight;

        switch (ship.ShipClass)
        {
            case ShipClasses.Elite:
                orbitorWeight *= 2f;
                break;
            case ShipClasses.Rival:
                orbitorWeight *= 3f;
                break;
            case ShipClasses.Boss:
                orbitorWeight *= 4f;
                break;
        }

        // Each of the four weights is rolled on its own, so a ship that passes the gate gains
        // between zero and four orbitors, and later ones are rarer.
        if (RndHelper.Bool(orbitorWeight))
        {
            for (int i = 0; i < orbitorWeights.Length; i++)
            {
                if (RndHelper.Bool(orbitorWeights[i]))
                {
                    ship.AddOrbitor(orbitorPrefab);
                }
            }
        }
    }
        
    public void CreateDrops(Ship source)
    {
        // Ships marked IsSpawn drop nothing at all, not even their own GetDrops list.
        if (source.IsSpawn)
        {
            return;
        }

        // Ship-specific drops come first and are created for every class that reaches this point,
        // including players and structures.
        source.GetDrops(d =>
        {
            Pickup.Create(d, source.transform.position, source);
        });

        // Players give up both equipped weapons and one orbitor pickup per orbitor, then return,
        // so none of the rolls below apply to them.
        if (source.ShipClass == ShipClasses.Player)
        {
            Pickup.Create(source.Primary.WeaponData, source.transform.position, source);
            Pickup.Create(source.Secondary.WeaponData, source.transform.position, source);
            source.GetOrbitors(o =>
            {
                Pickup.Create(orbitorPrefab, source.transform.position, source);
            });

            return;
        }

        DropParams dropParams = source.ShipData.dropParams;
        // A structure whose dropValue is zero or below falls through to the general ship path in
        // the else branch.
        if (source.ShipClass == ShipClasses.Structure && dropParams.dropValue > 0)
        {
            switch (dropParams.dropType)
            {
                case DropTypes.Data:
                    // The spray amount is (Level + dropValue) × random mod × (1 + data modifier).
                    // For example, Level 3, dropValue 7, modifier 0.2 and a mod of 1 give 12.
                    DataSpray.Create(source.transform.position, source.transform, (source.Level + dropParams.dropValue) * RndHelper.Mod(0.5f) * (1f + source.DropModifier.data), DataSpray.Type.Data);
                    break;

                case DropTypes.Credits:
                    DataSpray.Create(source.transform.position, source.transform, (source.Level + dropParams.dropValue) * RndHelper.Mod(0.5f) * (1f + source.DropModifier.credits), DataSpray.Type.Credits);
                    break;

                case DropTypes.Random:
                    PickupData pd = null;
                    // Random drops scale with the level's difficulty rather than the structure's
                    // own Level; difficulty 0 gives level 1.
                    int level = Composer.Level.difficulty + 1;
                    // A coin flip between a unique weapon and an upgrade.
                    if (RndHelper.Bool())
                    {
                        // The ignore list holds every player's equipped primary and secondary plus
                        // every weapon already dropped this level, and it is passed to
                        // GetUniqueWeapon along with the boss weapon rate.
                        List<WeaponData> ignore = new List<WeaponData>();
                        foreach (Player player in Composer.Instance.Session.Players)
                        {
                            ignore.Add(player.Ship.Primary.WeaponData);
                            ignore.Add(player.Ship.Secondary.WeaponData);
                        }

                        Composer.Level.GetDroppedPickups(p =>
                        {
                            if (p.Type == PickupTypes.Weapon)
                            {
                                ignore.Add(p as WeaponData);
                            }
                        });

                        pd = Composer.Level.pickupPool.GetUniqueWeapon(level, ignore, bossWeaponDroprate, 1f);
                    }
                    else
                    {
                        pd = Composer.Level.pickupPool.GetUpgrade(level);
                    }

                    // Both branches record their result, so later HasDropped checks and ignore
                    // lists in this level include it.
                    Composer.Level.AddDroppedPickup(pd);
                    Pickup.Create(pd, source.transform.position, source);

                    break;
            }
        }
        else
        {
            // - HULL DROPS:
            float hullPercentage = Composer.AveragePlayerHullPercentage;
            // Hull drops happen only while the players' average hull percentage is below 1. The
            // weight rises as hull falls, from just over 0.125 near full hull up to 0.125 × 1.5 at
            // zero. For example, an average of 0.5 gives 0.125 × 1.25 = 0.15625, which an elite
            // doubles to 0.3125.
            if (hullPercentage < 1f)
            {
                float hullWeight = hullDropRate * (1.5f - hullPercentage / 2f);
                // Rival and boss both multiply by 5 and elite by 2; every other class keeps the
                // base weight.
                switch (source.ShipClass)
                {
                    case ShipClasses.Elite:
                        hullWeight *= 2f;
                        break;
                    case ShipClasses.Rival:
                        hullWeight *= 5f;
                        break;
                    case ShipClasses.Boss:
                        hullWeight *= 5f;
                        break;
                }

                if (RndHelper.Bool(hullWeight))
                {
                    int num = 1;
                    // A melee primary adds a second hull pickup.
                    if (source.Primary && source.Primary.WeaponData.weaponType == WeaponTypes.Melee)
                    {
                        num++;
                    }

                    for (int i = 0; i < num; i++)
                    {
                        Pickup.Create(hullSmallPrefab, source.transform.position, source);
                    }
                }
            }

            // - WEAPON DROPS:
            DropWeapon(source, source.Primary);
            // Each weapon slot rolls separately in DropWeapon, so a ship can drop its primary, its
            // secondary, both or neither.
            DropWeapon(source, source.Secondary);

            // - POWER DROPS:
            if (source.ShipClass == ShipClasses.Player)
            {
                for (int k = 0; k < source.Power; k++)
                {
                    Pickup.Create(powerPrefab, source.transform.position, source);
                }
            }

            // - KEY DROPS:
            DropKey(source);

            // - ORBITOR DROPS:
            int orbitorCount = 0;
            // Orbitors are counted first and DropOrbitor is then called that many times, so the
            // number of calls is fixed by the orbitors present before any is dropped.
            source.GetOrbitors(o =>
            {
                orbitorCount++;
            });

            for (int i = 0; i < orbitorCount; i++)
            {
                source.DropOrbitor();
            }

            // - DATA DROPS:
            if (source.AI)
            {
                // Only ships with AI spray data. The value has a random part scaled by the ship's
                // Level and data modifier, plus a fixed part of 0.75 × ShipData.level^1.3. For
                // example, ShipData.level 10 adds about 0.75 × 19.95 ≈ 14.96.
                float dataValue = source.Level * 0.6f * RndHelper.Mod(0.5f) * (1f + source.DropModifier.data) + Mathf.Pow(source.ShipData.level, 1.3f) * 0.75f;
                DataSpray.Create(source.transform.position, source.transform, dataValue, DataSpray.Type.Data);
            }
        }
    }
    #endregion


    //-------------------------------------------------
    #region Private - Drop Methods.
    private void DropKey(Ship source)
    {
        // Keys drop only for ships carrying a TriggerDrop whose barricade ID is zero or more.
        if (source.TriggerDrop == null) { return; }


        if (source.TriggerDrop.barricadeID >= 0)
        {
            Pickup go = Pickup.Create(keyBarricadePrefab, source.transform.position, source);
            go.Trigger.Set(source.TriggerDrop);
        }
    }

    private void DropCredits(Ship source)
    {

    }

    private void DropConsumable(Ship source)
    {
        if (!source) { return; }

        // The class picks the chance, and any class not listed, such as players or structures,
        // keeps a rate of 0.
        float dropRate = 0;
        switch (source.ShipClass)
        {
            case ShipClasses.Common:
                dropRate = commonConsumableDroprate;
                break;
            case ShipClasses.Elite:
                dropRate = eliteConsumableDroprate;
                break;
            case ShipClasses.Boss:
                dropRate = bossConsumableDroprate;
                break;
            case ShipClasses.Rival:
                dropRate = rivalConsumableDroprate;
                break;
        }

        if (RndHelper.Bool(dropRate))
        {
            ConsumableData c = Composer.Level.pickupPool.GetConsumable(source.Level);
            Pickup.Create(c, source.transform.position, source);
        }
    }

    private void DropUpgrade(Ship source)
    {
        if (!source) { return; }

        // This uses the same class table as DropConsumable, but with the upgrade rates.
        float dropRate = 0;
        switch (source.ShipClass)
        {
            case ShipClasses.Common:
                dropRate = commonUpgradeDroprate;
                break;
            case ShipClasses.Elite:
                dropRate = eliteUpgradeDroprate;
                break;
            case ShipClasses.Boss:
                dropRate = bossUpgradeDroprate;
                break;
            case ShipClasses.Rival:
                dropRate = rivalUpgradeDroprate;
                break;
        }

        if (RndHelper.Bool(dropRate))
        {
            UpgradeData c = Composer.Level.pickupPool.GetUpgrade(source.Level);
            Pickup.Create(c, source.transform.position, source);
        }
    }

    private void DropWeapon(Ship source, Weapon weapon)
    {
        // The weapon is skipped when the slot is empty, when it is melee, when every player
        // already holds it, or when it has already dropped this level.
        if (!weapon) { return; }
        if (weapon.WeaponData.weaponType == WeaponTypes.Melee) { return; }
        if (Composer.EveryPlayerHasWeapon(weapon.WeaponData)) { return; }
        if (Composer.Level.HasDropped(weapon.WeaponData)) { return; }


        float dropRate = 0;
        // Base rate by weapon class: 0.5 for primary, 1 for secondary, and 0 for any other class.
        switch (weapon.WeaponData.weaponClass)
        {
            case WeaponClass.Primary:
                dropRate = primaryDroprate;
                break;
            case WeaponClass.Secondary:
                dropRate = secondaryDroprate;
                break;
        }

        switch (source.ShipClass)
        {
            case ShipClasses.Common:
                dropRate *= commonWeaponDroprate;
                break;
            case ShipClasses.Elite:
                dropRate *= eliteWeaponDroprate;
                break;
            case ShipClasses.Boss:
                dropRate *= bossWeaponDroprate;
                break;
            case ShipClasses.Rival:
                dropRate *= rivalWeaponDroprate;
                break;
            // Unlisted ship classes use the common rate.
            default:
                dropRate *= commonWeaponDroprate;
                break;
        }

        // Higher-level weapons are rarer, because the rate is divided by 1 + 0.05 × level, so
        // level 10 keeps two thirds. For example, a level 10 primary from a common ship: 0.5 ×
        // 0.035 × 0.667 ≈ 0.0117.
        dropRate *= 1f / (1f + weapon.WeaponData.level * 0.05f);

        // Rivals drop every weapon that passed the early checks, whatever the roll gives. The drop
        // is then recorded so later HasDropped checks skip this weapon.
        if (RndHelper.Bool(dropRate) || source.ShipClass == ShipClasses.Rival)
        {
            Pickup.Create(weapon.WeaponData, source.transform.position, source);
            Composer.Level.AddDroppedPickup(weapon.WeaponData);
        }
    }
    #endregion


    //-------------------------------------------------
    #region Public - Special Drop Methods.
    public void DoSecretDrops(Vector3 pos)
    {
        // The 0.85 roll chooses a data spray worth (10 + 10 × session difficulty) × random mod;
        // for example, difficulty 2 gives 30 before the mod. Otherwise a level 1 upgrade drops.
        if (RndHelper.Bool(0.85f))
        {
            float credits = (10 + Composer.Instance.Session.Difficulty * 10) * RndHelper.Mod(0.5f);
            DataSpray.Create(pos, credits, DataSpray.Type.Data);
        }
        else
        {
            UpgradeData ud = Composer.Level.pickupPool.GetUpgrade(1);
            Pickup go = Pickup.Create(ud, pos, null);
            // The pickup is created with no source ship, so Init leaves its velocity at zero; a
            // random drop velocity is set here instead.
            go.Rigidbody.velocity = Pickup.RandomDropVelocity;
        }
    }
    #endregion


    //-------------------------------------------------
    #region Public - Custom Drop Methods.
    public bool AddDrone(Ship ship)
    {
        return false;
    }

    private void DropDrone(Ship source)
    {
        if (!source.Drone.DroneData) { return; }

        // Drones and drives follow the weapon pattern but without a roll. They drop when not every
        // player already has one and it has not dropped this level, and they are then recorded.
        if (!Composer.EveryPlayerHasCore(source.Drone.DroneData) && !Composer.Level.HasDropped(source.Drone.DroneData))
        {
            Pickup.Create(source.Drone.DroneData, source.transform.position, source);
            Composer.Level.AddDroppedPickup(source.Drone.DroneData);
        }
    }

    private void DropDrive(Ship source)
    {
        if (!source.Drive) { return; }

        if (!Composer.EveryPlayerHasDrive(source.Drive) && !Composer.Level.HasDropped(source.Drive))
        {
            Pickup.Create(source.Drive, source.transform.position, source);
            Composer.Level.AddDroppedPickup(source.Drive);
        }
    }
    #endregion


    //-------------------------------------------------
    #region Public - Custom Data Spray Methods.
    public BonusData GetDataPrefab(float data)
    {
        // Tiers are checked from the largest down, so the first threshold met wins. For example,
        // with tier values 5, 20 and 100, an amount of 30 gets the large prefab and anything under
        // 5 gets the small one.
        if (data >= dataSuperPrefab.bonusValue)
        {
            return dataSuperPrefab;
        }
        else if (data >= dataLargePrefab.bonusValue)
        {
            return dataLargePrefab;
        }
        else if (data >= dataMediumPrefab.bonusValue)
        {
            return dataMediumPrefab;
        }
        else
        {
            return dataSmallPrefab;
        }
    }

    public BonusData GetCreditsPrefab(float credits)
    {
        // There are only two tiers: amounts at or above the large prefab's bonusValue get it, and
        // everything else gets the small one.
        if (credits >= creditsLargePrefab.bonusValue)
        {
            return creditsLargePrefab;
        }

        return creditsSmallPrefab;
    }
    #endregion
}
