/*
 * Abstract base for pickup assets. Subclasses fix the Type and the pickup rules (auto pickup,
 * interaction, light, despawning), while this class holds shared model and sound fields, movement
 * constants read by Pickup, localized names and a cost formula.
 */
using UnityEngine;
using System.Collections.Generic;


public abstract class PickupData : ScriptableObject
{
    //-------------------------------------------------
    #region Variables.
    /// <summary>
    /// This is the tag represents the StringPool localized name
    /// </summary>
	public string tag;
    public MeshData model;
    public string pickupSound;
    public string computerSound;
    public int level;
    /// <summary>
    /// Shared by every instance. Description returns this same list, cleared on each call, so
    /// callers must copy it before reading another description.
    /// </summary>
    protected static List<string> stringBuffer = new List<string>(64);

    /// <summary>
    /// decell, dropSpeed and maxVelocity drive Pickup's deceleration, speed cap, drop velocity and
    /// knockback.
    /// </summary>
    public const float decell = 4f;
    public const float dropSpeed = 3.3f;
    public const float dropLifetime = 11f;
    public const float maxVelocity = 16f;
    public const float collisionRadius = 0.5f;
    public const float rotationSpeed = 60f;
    public const float bobFreq = 3f;
    public const float lightRange = 2f;
    public const float lightIntensity = 2.5f;
    public const float despawnFXPreTime = 2f;
    public const float dynamicLength = 0.5f;
    public const float dynamicWidth = 0.4f;
    public const float dropLockTime = 2.5f;

    public const float creditsScale = 50f;
    public const string creditsSymbol = "CR";
    #endregion
    public abstract PickupTypes Type { get; }

    public abstract bool IsAutoPickup(Ship ship);
    public abstract bool IsInteractable { get; }
    public abstract bool UseLight { get; }
    public abstract bool Despawns { get; }

    /// <summary>
    /// Localization key for the short name: the tag with S appended.
    /// </summary>
    public string TagShort { get { return tag + "S"; } }
    /// <summary>
    /// Randomized per call, so each read can return a different value.
    /// </summary>
    public virtual float Lifetime { get { return dropLifetime * RndHelper.Mod(0.5f); } }

    #region Properties.
    public string Name { get { return StringPool.Instance.Get("Equipment", tag).ToUpper(); } }
    public string NameShort { get { return StringPool.Instance.Get("Equipment", TagShort).ToUpper(); } }
    public virtual List<string> Description
    {
        get
        {
            stringBuffer.Clear();

            stringBuffer.Add("This some wild shit mister");

            return stringBuffer;
        }
    }

    public int Cost
    {
        get
        {
            // Only upgrades, drives, weapons and drones get a nonzero modifier; every other type
            // stays at 0.
            float modifier = 0;
            switch (Type)
            {
                case PickupTypes.Upgrade: modifier = 1f; break;
                case PickupTypes.Drive: modifier = 1.5f; break;
                case PickupTypes.Weapon: modifier = 1f; break;
                case PickupTypes.Drone: modifier = 0.75f; break;
            }
            // For example, a level 2 weapon gives (100 + 100^0.75 ≈ 31.6) × 1 × 50 ≈ 6581, which
            // is then passed to MathHelper.RoundToMultiple with 50.
            int val = Mathf.RoundToInt((100 + Mathf.Pow(level * 50, 0.75f)) * modifier * creditsScale);
            val = MathHelper.RoundToMultiple(val, 50);
            return val;
        }
    }
    #endregion
}
