/*
 * An asset listing perks. GetPerks returns a new list, so callers may reorder or shrink it freely.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PerkLibrary : ScriptableObject
{
    [SerializeField]
    List<PerkData> perks = new List<PerkData>();

    public List<PerkData> GetPerks()
    {
        return new List<PerkData>(perks);
    }
}
