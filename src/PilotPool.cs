/*
 * Keeps the list of pilots still available, in runtime copies made from an asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PilotPool : ScriptableObject
{
   [SerializeField] List<PilotData> pilots = new List<PilotData>();
   public static PilotPool Create(PilotPool prefab)
   {
      PilotPool pool = CreateInstance<PilotPool>();
      // Copies the list so that RemovePilot never changes the asset's own list.
      pool.pilots = new List<PilotData>(prefab.pilots);
      return pool;
   }

   public List<PilotData> GetPilots() {
      // Return a copy, in case pilots are i.e. entirely eliminated
      return new List<PilotData>(pilots);
   }
   public void RemovePilot(PilotData pd) {
      pilots.Remove(pd);
   }
}
