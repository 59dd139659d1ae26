// Stand-in for the Exploder package: nothing breaks apart; the callback hears "finished" on the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace Exploder
{
	public class ExploderObject : MonoBehaviour
	{
		public enum ExplosionState { ExplosionStarted, ExplosionFinished }
		public delegate void OnExplosion(float timeMS, ExplosionState state);

		public float Force;
		public bool UseForceVector;
		public Vector3 ForceVector;
		public int TargetFragments;
		public bool DestroyOriginalObject;
		readonly List<OnExplosion> pending = new List<OnExplosion>();

		public void ExplodeObject(GameObject target, OnExplosion callback)
		{
			if (DestroyOriginalObject) Destroy(target);
			if (callback != null) pending.Add(callback);
		}

		void Update()
		{
			var done = pending.ToArray();
			pending.Clear();
			foreach (var callback in done) callback(0f, ExplosionState.ExplosionFinished);
		}
	}

	public static class ExploderUtils
	{
		public static void SetActive(GameObject go, bool active) => go.SetActive(active);
	}
}

namespace Exploder.Utils
{
	// The scene's one exploder, made on first use (and again after a scene load took it).
	public static class ExploderSingleton
	{
		static ExploderObject instance;

		public static ExploderObject Instance
		{
			get
			{
				if (instance == null) instance = new GameObject("Exploder").AddComponent<ExploderObject>();
				return instance;
			}
		}
	}
}
