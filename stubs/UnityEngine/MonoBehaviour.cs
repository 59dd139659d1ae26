// Stand-in for UnityEngine.MonoBehaviour and ScriptableObject: coroutines, Invoke, print; messages are called by the Host frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> routines = new List<Coroutine>();

		// Runs the routine at once up to its first yield. An inactive object cannot start one, as in Unity.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (destroyed || go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Host.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine.done = true;
			routines.Remove(routine);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in routines) c.done = true;
			routines.Clear();
		}

		// Calls the named method after `time` seconds of game time.
		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		// Serialized plain fields are filled in, then Awake and OnEnable are sent, as Unity does.
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloner.FillSerialized(so);
			Host.Call(so, "Awake");
			Host.Call(so, "OnEnable");
			return so;
		}
	}
}
