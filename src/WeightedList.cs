using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One entry of a WeightedList: the item and its weight.
/// </summary>
public class WeightedElement<T>
{
	public T item;
	public float weight;

	public WeightedElement(T item, float weight)
	{
		this.item = item;
		this.weight = weight;
	}
}

/// <summary>
/// Items drawn at random in proportion to their weights. Adding an item again adds to its weight.
/// </summary>
public class WeightedList<T>
{
	private readonly Dictionary<T, WeightedElement<T>> table = new Dictionary<T, WeightedElement<T>>();
	private float totalWeight;

	public WeightedList()
	{
	}

	public WeightedList(WeightedList<T> other)
	{
		foreach (var pair in other.table)
			AddItem(pair.Key, pair.Value.weight);
	}

	public Dictionary<T, WeightedElement<T>> Elements { get { return table; } }

	public int Count { get { return table.Count; } }

	public void AddItem(T item, float weight)
	{
		WeightedElement<T> e;
		if (table.TryGetValue(item, out e))
			e.weight += weight;
		else
			table[item] = new WeightedElement<T>(item, weight);
		totalWeight += weight;
	}

	public void RemoveItem(T item)
	{
		WeightedElement<T> e;
		if (table.TryGetValue(item, out e))
		{
			totalWeight -= e.weight;
			table.Remove(item);
		}
	}

	public bool ContainsItem(T item)
	{
		return table.ContainsKey(item);
	}

	public void Clear()
	{
		table.Clear();
		totalWeight = 0f;
	}

	/// <summary>
	/// A weighted random item; default(T) when the list is empty.
	/// </summary>
	public T GetRandomElement()
	{
		float pick = UnityEngine.Random.value * totalWeight;
		T last = default(T);
		foreach (var pair in table)
		{
			last = pair.Key;
			pick -= pair.Value.weight;
			if (pick < 0f)
				return last;
		}
		return last;
	}
}

/// <summary>
/// Inspector list of prefabs with weights.
/// </summary>
[Serializable]
public class WeightedGameObjectList
{
	[Serializable]
	public class Entry
	{
		public GameObject gameObject;
		public float weight = 1f;
	}

	public List<Entry> elements = new List<Entry>();

	public GameObject GetRandomElement()
	{
		var list = new WeightedList<GameObject>();
		foreach (var e in elements)
			list.AddItem(e.gameObject, e.weight);
		return list.GetRandomElement();
	}
}
