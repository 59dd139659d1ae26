using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class SceneryPool : ScriptableObject
{
	[Serializable]
	private class Entry
	{
		public Scenery prefab;

        public float weight;
    }

    [SerializeField]
    List<Entry> entries = new List<Entry>();

	/// <summary>
	/// Builds a fresh weighted table on each call, so edits to entries take effect at the next
	/// call.
	/// </summary>
	public WeightedList<Scenery> GetTable()
	{
        // Without a Composer the difficulty falls back to 0.
        int dif = (Composer.Instance != null) ? Composer.Level.difficulty : 0;

		var list = new WeightedList<Scenery>();

        foreach (Entry entry in entries)
        {
            // Weight falls off with the gap between difficulty and prefab level: a gap of 0 with
            // weight 1 gives 1, a gap of 2 gives 1/3.
            float weight = (1f / (1 + Mathf.Abs(dif - entry.prefab.level))) * entry.weight;

            list.AddItem(entry.prefab, weight);
        }

        return list;
    }
}
