/*
 * Holds weighted rival entries, each with a minimum level; Create copies an asset's entries into a
 * new runtime instance.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class RivalPool : ScriptableObject
{
   [SerializeField]
   List<RivalEntry> pool = new List<RivalEntry>();
   WeightedList<RivalEntry> table = new WeightedList<RivalEntry>();

   public static RivalPool Create(RivalPool prefab)
   {
      RivalPool pool = CreateInstance<RivalPool>();
      pool.pool.AddRange(prefab.pool);
      return pool;
   }

   [System.Serializable]
   class RivalEntry
   {
      /// <summary>
      /// The relative chance of this entry being picked.
      /// </summary>
      public float weight;
      public int minLevel;
   }
}
