// Stand-in for PathologicalGames PoolManager: named spawn pools that reuse despawned instances.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	// Pools by name; a pool is made on first use (and again after a scene load destroyed it).
	public class SpawnPoolsDict
	{
		readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		public SpawnPool this[string name]
		{
			get
			{
				if (!pools.TryGetValue(name, out SpawnPool pool) || pool == null)
				{
					pool = new GameObject(name).AddComponent<SpawnPool>();
					pool.poolName = name;
					pools[name] = pool;
				}
				return pool;
			}
		}
	}

	// Spawned instances hang where they are put; despawned ones wait, inactive, under the pool's object.
	public class SpawnPool : MonoBehaviour
	{
		public string poolName;
		readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
		readonly Dictionary<Transform, List<Transform>> idle = new Dictionary<Transform, List<Transform>>();
		readonly HashSet<Transform> spawned = new HashSet<Transform>();

		public Transform Spawn(Transform prefab)
		{
			return Place(Take(prefab, transform), prefab.localPosition, prefab.localRotation, false);
		}

		public Transform Spawn(Transform prefab, Transform parent)
		{
			return Place(Take(prefab, parent), prefab.localPosition, prefab.localRotation, false);
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
		{
			return Place(Take(prefab, transform), pos, rot, true);
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
		{
			return Place(Take(prefab, parent), pos, rot, true);
		}

		public ParticleSystem Spawn(ParticleSystem prefab, Vector3 pos, Quaternion rot, Transform parent)
		{
			return Spawn(prefab.transform, pos, rot, parent).GetComponent<ParticleSystem>();
		}

		// A waiting instance of the prefab, or a new one; parented and still unannounced.
		Transform Take(Transform prefab, Transform parent)
		{
			if (parent == null) parent = transform;
			if (idle.TryGetValue(prefab, out List<Transform> list))
			{
				while (list.Count > 0)
				{
					Transform t = list[list.Count - 1];
					list.RemoveAt(list.Count - 1);
					if (t == null) continue;
					t.SetParent(parent, false);
					return t;
				}
			}
			Transform inst = Instantiate(prefab, parent);
			prefabOf[inst] = prefab;
			return inst;
		}

		Transform Place(Transform inst, Vector3 pos, Quaternion rot, bool world)
		{
			if (world)
			{
				inst.position = pos;
				inst.rotation = rot;
			}
			else
			{
				inst.localPosition = pos;
				inst.localRotation = rot;
			}
			spawned.Add(inst);
			inst.gameObject.SetActive(true);
			inst.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			return inst;
		}

		public void Despawn(Transform inst)
		{
			if (!spawned.Remove(inst))
			{
				// Not spawned here (already despawned, or from a pool gone with its scene).
				if (!prefabOf.ContainsKey(inst)) inst.gameObject.SetActive(false);
				return;
			}
			inst.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
			inst.gameObject.SetActive(false);
			inst.SetParent(transform, false);
			Transform prefab = prefabOf[inst];
			if (!idle.TryGetValue(prefab, out List<Transform> list)) idle[prefab] = list = new List<Transform>();
			list.Add(inst);
		}
	}
}
