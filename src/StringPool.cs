/*
 * Loads text assets of key=value lines into one dictionary per asset, named after that asset, and
 * looks up strings by pool and tag; the object persists across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class StringPool : Singleton<StringPool> 
{
	public bool debug;
	
	[SerializeField]
	private List<TextAsset> textAssets = new List<TextAsset>();

	private Dictionary<string, Dictionary<string, string>> pools = new Dictionary<string, Dictionary<string, string>>();

	private void Awake()
	{
		foreach (var asset in textAssets)
		{
			LoadPool(asset);
		}

		DontDestroyOnLoad(this);
	}

	public string Get(string pool, string tag)
	{
		var value = "";
		// An unknown pool name throws from the dictionary indexer; only an unknown tag returns the
		// fallback text.
		if (pools[pool].TryGetValue(tag, out value))
		{
			return value;
		}

		return "Invalid tag " + tag;
	}

	private void LoadPool(TextAsset pool)
	{
		try
		{
			if (debug)
			{
				print(pool.name);
			}
			
			pools.Add(pool.name, new Dictionary<string, string>());
			
			// Splitting on each newline character leaves empty entries between CR and LF, which
			// the length check skips.
			var entries = pool.text.Split(System.Environment.NewLine.ToCharArray());
			foreach(var entry in entries)
			{
				if (entry.Length == 0)
				{
					continue;
				}
				
				// Only the text between the first and second '=' becomes the value; a line without
				// '=' throws, and the outer catch then stops loading that pool.
				var entryPart = entry.Split(new char[]{'='});
				var key = entryPart[0];
				var value = entryPart[1];
				try
				{
					pools[pool.name].Add(key, value);
				
					if (debug)
					{
						print(key + " " + value);
					}
				}
				catch (System.Exception e)
				{
					Debug.LogError(pool.name + " has duplicate entry " + key);
				}
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError(pool.name + " is a disaster.");
		}
	}
}
