/*
 * Picks Location assets at random, weighted by closeness to a requested difficulty. Create copies
 * a source asset so that runtime removals leave the source unchanged. Get returns the debug
 * locations first, then draws from entries without repeats. OnLocationSelected removes a chosen
 * location from entries and refills entries from cache once they run out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class LocationPool : ScriptableObject
{
	[SerializeField]
	List<Entry> entries = new List<Entry>();
	List<Entry> cache = new List<Entry>();

	[SerializeField]
	List<Location> debug = new List<Location>();

	public static LocationPool Create(LocationPool source)
	{
		var pool = CreateInstance<LocationPool>();
		pool.entries = new List<Entry>(source.entries);
		// cache keeps the full starting list, which is used to refill entries after
		// OnLocationSelected has removed every one.
		pool.cache = new List<Entry>(source.entries);
		pool.debug = new List<Location>(source.debug);
		return pool;
	}

	[Serializable]
	struct Entry
	{
		public Location item;
		public float weight;
	}

	public List<Location> Get(int count, int difficulty)
	{
		var temp = new List<Entry>(entries);
		var locations = new List<Location>();
		// Debug locations are always included and count toward count, so if there are count or
		// more of them, no weighted draw happens.
		locations.AddRange(debug);

		while (temp.Count > 0 && locations.Count < count)
		{
			var list = new WeightedList<Entry>();
			foreach (var entry in temp)
			{
				// Locations nearer the wanted difficulty weigh more: a gap of 0 gives weight 1 and
				// a gap of 3 gives 0.25.
				var weight = 1f / (1 + Mathf.Abs(entry.item.difficulty - difficulty));
				list.AddItem(entry, weight);
			}

			var choice = list.GetRandomElement();
			// Removing the drawn entry from the working copy prevents duplicates within one call;
			// entries itself is not changed here.
			temp.Remove(choice);
			locations.Add(choice.item);
		}

		return locations;
	}

	public void OnLocationSelected(Location location)
	{
		foreach (var entry in entries)
		{
			if (entry.item == location)
			{
				// The break right after Remove leaves the foreach before its enumerator advances,
				// since advancing over the changed list would throw.
				entries.Remove(entry);
				break;
			}
		}

		if (entries.Count == 0)
		{
			entries.AddRange(cache);
		}
	}
}
