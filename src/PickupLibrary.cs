/*
 * An asset holding the full lists of weapons, drones, drives, consumables and upgrades. Each
 * accessor returns a new shallow list copy, so callers can add, remove or reorder entries without
 * changing the serialized lists, while the items themselves stay shared assets.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu]
public class PickupLibrary : ScriptableObject
{
    //-------------------------------------------------
    #region Serialized Fields.
    [SerializeField]
    private List<WeaponData> weapons = new List<WeaponData>();
    [SerializeField]
    private List<DroneData> drones = new List<DroneData>();
    [SerializeField]
    private List<DriveData> drives = new List<DriveData>();
    [SerializeField]
    private List<ConsumableData> consumables = new List<ConsumableData>();
    [SerializeField]
    private List<UpgradeData> upgrades = new List<UpgradeData>();
    #endregion


    //-------------------------------------------------
    #region Public - Accessors.
    public List<WeaponData> GetWeapons()
    {
        // A new list is allocated on every call, so callers that read it often should keep the
        // result.
        return new List<WeaponData>(weapons);
    }

    public List<DroneData> GetDrones()
    {
        return new List<DroneData>(drones);
    }

    public List<DriveData> GetDrives()
    {
        return new List<DriveData>(drives);
    }

    public List<ConsumableData> GetConsumables()
    {
        return new List<ConsumableData>(consumables);
    }

    public List<UpgradeData> GetUpgrades()
    {
        return new List<UpgradeData>(upgrades);
    }
    #endregion
}
