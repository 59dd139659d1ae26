/*
 * An asset that describes a pilot: its name key, looks, specialties, perk library, bonuses, AI and
 * weapons, plus the constants Pilot uses for its XP curve.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PilotData : ScriptableObject
{
   public string tagName;
   public Sprite portrait;
   public ShipColors shipColors;

   public List<PerkData> specialties;
   public PerkLibrary perkLibrary;

   public PilotBonus levelBonus;
   public PilotBonus passiveBonus;

   public AIData aiData;

   public WeaponData primary;
   public WeaponData secondary;


   /// <summary>
   /// Looks up the display name in the Actors string table, keyed by tagName.
   /// </summary>
   public string Name => Singleton<StringPool>.Instance.Get("Actors", tagName);
   public const int xpReqBase = 50;
   public const int xpReqPerLevel = 350;
   public const float xpExp = 0.50f;

   [System.Serializable]
   public struct PilotBonus
   {
      public ShipModifier shipModifier;
      public TechModifier techModifier;
      public WeaponModifier weaponModifier;

      /// <summary>
      /// Joins the bonus texts in this order: ship, then tech, then weapon.
      /// </summary>
      public List<string> ToStrings()
      {
         List<string> bonuses = new List<string>();
         bonuses.AddRange(shipModifier.GetBonusStrings());
         bonuses.AddRange(techModifier.GetBonusStrings());
         bonuses.AddRange(weaponModifier.GetBonusStrings());
         return bonuses;
      }
   }
}
