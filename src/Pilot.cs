using System.Collections.Generic;
using UnityEngine;

public class Pilot : ScriptableObject
{
   private Ship ship;

   public PilotData Data {get; private set;}
   public PerkPool SpecialityPool {get; private set;}
   public PerkPool PerkPool {get; private set;}
   public PerkData LastSelectedPerk {get; private set;}

   public List<int> LevelBuffer = new List<int>();

   /// <summary>
   /// Cost of the next level from the ship's current level: level 0 needs 50, level 1 needs 50 +
   /// 350·√2 ≈ 545, level 3 needs 50 + 3·350·2 = 2150.
   /// </summary>
   public int XPToNextLevel {
      get {
         return Mathf.RoundToInt(PilotData.xpReqBase + ship.Level * PilotData.xpReqPerLevel * Mathf.Pow(ship.Level + 1, PilotData.xpExp));
      }
   }

   private float _xp = 0;
   public float XP {
      get {
         return _xp;
      }
      set {
         value = Mathf.Max(0, value);

         if (value > 0)
         {
            // The cost is re-read each pass because LevelUp raises ship.Level, so one large gain
            // can cross several levels at rising costs.
            while (value >= XPToNextLevel)
            {
               // Subtract before LevelUp so the cost charged is the one for the level being left.
               value -= XPToNextLevel;
               LevelUp();
            }
         }

         _xp = value;
      }
   }

   /// <summary>
   /// Specialties are taken out of the general library copy so a perk is never offered from both
   /// pools.
   /// </summary>
   public static Pilot Create(PilotData data, Ship ship)
   {
      Pilot p = CreateInstance<Pilot>();
      p.Data = data;
      p.ship = ship;

      p.SpecialityPool = new PerkPool(p.Data.specialties);

      List<PerkData> perkLibrary = p.Data.perkLibrary.GetPerks();
      foreach (PerkData spec in p.Data.specialties)
         perkLibrary.Remove(spec);

      p.PerkPool = new PerkPool(perkLibrary);

      return p;
   }

   void LevelUp()
   {
      ship.LevelUp();
      ship.AddShipModifier(Data.levelBonus.shipModifier);
      ship.AddTechModifier(Data.levelBonus.techModifier);
      ship.AddWeaponModifier(Data.levelBonus.weaponModifier);

      int lvl = ship.Level;
      // Each level queues lvl + 1; OnPerkSelected applies the chosen perk that many times and
      // consumes entries oldest first.
      LevelBuffer.Add(lvl + 1);

      // The player chooses the perk in the Perk menu; other pilots (rivals) take a random one
      if (ship.ShipClass != ShipClasses.Player)
         OnPerkSelected(Extensions.GetRandomElement(GetPerks()));
   }

   /// <summary>
   /// Shared static buffer: every GetPerks call overwrites the list returned by the previous one.
   /// </summary>
   static List<PerkData> perkBuffer = new List<PerkData>(4);
   public List<PerkData> GetPerks() {
      // Integer Random.Range excludes the maximum, so 1 or 2 specialty perks are drawn.
      int pick = Random.Range(1, 3);

      perkBuffer.Clear();
      perkBuffer.AddRange(SpecialityPool.GetPerks(pick));
      // The general pool tops the offer up to four, covering any shortfall from the specialty
      // pool.
      perkBuffer.AddRange(PerkPool.GetPerks(4 - perkBuffer.Count));
      return perkBuffer;
   }
   public void OnPerkSelected(PerkData p) {
      LastSelectedPerk = p;
      for (int i = 0; i < LevelBuffer[0]; i++)
         p.Apply(ship);
      LevelBuffer.RemoveAt(0);

      if (Data.specialties.Contains(p))
         SpecialityPool.OnPerkSelected(p);
      else
         PerkPool.OnPerkSelected(p);
   }
}
