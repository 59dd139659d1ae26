// Stand-in for the Unity player loop (not a Unity type): Host.Frame runs one frame of the life cycle, coroutines, Invoke, Destroy and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		// Game time that one Frame() advances (times Time.timeScale).
		public static float frameStep = 1f / 60f;

		// Called after a LoadScene has destroyed the old scene's objects, to make the new scene's objects.
		public static Action<int> sceneBuilder;

		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public double time;
			public bool done;
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<(double time, Object obj)> delayedDestroy = new List<(double, Object)>();
		static readonly Dictionary<(Type, string), Receiver> receivers = new Dictionary<(Type, string), Receiver>();

		// One frame: Start, FixedUpdate steps, Update, coroutines, Invoke, LateUpdate, end-of-frame
		// coroutines, then queued Destroys and a pending scene load.
		public static void Frame()
		{
			Time.frameCount++;
			Time.unscaledFrameDelta = frameStep;
			Time.frameDelta = frameStep * Time.timeScale;
			Time.now += Time.frameDelta;

			Tick("Start");
			Time.inFixedStep = true;
			while (Time.fixedDeltaTime > 0 && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-9)
			{
				Time.fixedNow += Time.fixedDeltaTime;
				Tick("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
			}
			Time.inFixedStep = false;
			Tick("Update");
			ResumeCoroutines(false);
			RunInvokes();
			Tick("LateUpdate");
			ResumeCoroutines(true);
			EndOfFrame();
		}

		// Runs frames until `seconds` of game time have passed; while timeScale is 0 the frames'
		// unscaled time is counted instead, so the call always ends.
		public static void Run(float seconds)
		{
			double passed = 0;
			while (passed < seconds - 1e-6)
			{
				Frame();
				passed += Time.timeScale > 0 ? Time.frameDelta : Time.unscaledFrameDelta;
			}
		}

		// Destroys every object at once (OnDisable/OnDestroy are sent) and resets time, the scene
		// index and the engine's static state. Host settings (frameStep, sceneBuilder, Debug.onLog,
		// PlayerPrefs.filePath) are kept.
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parentT == null) DestroyNow(g);
			// Objects made by those callbacks go too, without messages.
			foreach (GameObject g in objects)
			{
				g.destroyed = true;
				foreach (Component c in g.components) c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			delayedDestroy.Clear();
			Time.Reset();
			SceneManager.activeIndex = 0;
			SceneManager.pendingLoad = -1;
			Application.quitRequested = false;
			Application.targetFrameRate = -1;
		}

		static void Tick(string message)
		{
			int n = behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (b.destroyed || !b.enabledState) continue;
				if (!b.started)
				{
					if (message != "Start" && message != "Update") continue;
					b.started = true;
					Call(b, "Start");
					if (b.destroyed || !b.enabledState || message == "Start") continue;
				}
				else if (message == "Start") continue;
				Call(b, message);
			}
		}

		// ---- registry and life cycle ----

		internal static void Register(GameObject g) { objects.Add(g); }

		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed) yield return g;
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject g in LiveObjects())
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.components.ToArray())
					if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}

		// The object and all its descendants, parents first.
		internal static List<GameObject> Hierarchy(GameObject root)
		{
			List<GameObject> list = new List<GameObject> { root };
			for (int i = 0; i < list.Count; i++)
				foreach (Transform t in list[i].transform.children) list.Add(t.go);
			return list;
		}

		internal static void Track(Component c)
		{
			if (c is MonoBehaviour b) behaviours.Add(b);
		}

		internal static void Added(Component c)
		{
			Track(c);
			if (c.go.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			if (!(c is MonoBehaviour) || c.destroyed) return;
			if (!c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake");
			}
			RefreshEnabled(c);
		}

		// Sends OnEnable or OnDisable when the component's enabled-and-active state changed.
		internal static void RefreshEnabled(Component c)
		{
			if (!(c is MonoBehaviour b)) return;
			bool want = !b.destroyed && b.awoken && b.enabledFlag && b.go.activeInHierarchy;
			if (want == b.enabledState) return;
			b.enabledState = want;
			Call(b, want ? "OnEnable" : "OnDisable");
		}

		// A GameObject's activeInHierarchy changed: its hierarchy is woken or put to sleep
		// (a deactivated object's coroutines stop, as in Unity).
		internal static void HierarchyActiveChanged(GameObject root)
		{
			foreach (GameObject g in Hierarchy(root))
			{
				if (g.destroyed) continue;
				bool active = g.activeInHierarchy;
				foreach (Component c in g.components.ToArray())
				{
					if (active) Wake(c);
					else
					{
						RefreshEnabled(c);
						if (c is MonoBehaviour b) b.StopAllCoroutines();
					}
				}
			}
		}

		// ---- messages ----

		// The receivers of one message on one type: the parameterless method and the one taking an argument.
		sealed class Receiver
		{
			public MethodInfo none, one;
		}

		// Calls the named method (any access, parameterless or taking the argument) if the type has
		// one; an exception is logged and the caller goes on. Returns whether a method was found.
		internal static bool Call(object target, string name, object arg = null)
		{
			Receiver r = Find(target.GetType(), name);
			MethodInfo m = arg != null ? r.one ?? r.none : r.none;
			if (m == null) return false;
			try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m == r.one ? new[] { arg } : null, null); }
			catch (Exception e) { Debug.LogException(e); }
			return true;
		}

		// The most derived method of each kind wins, as with Unity's messages.
		static Receiver Find(Type type, string name)
		{
			if (receivers.TryGetValue((type, name), out Receiver r)) return r;
			r = new Receiver();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == 0 && r.none == null) r.none = m;
					if (n == 1 && r.one == null) r.one = m;
				}
			receivers[(type, name)] = r;
			return r;
		}

		// SendMessage: every MonoBehaviour of the object that has the method receives it.
		internal static bool SendMessage(GameObject g, string name, object value)
		{
			bool any = false;
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed && Call(c, name, value)) any = true;
			return any;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			owner.routines.Add(c);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		// Runs the routine to its next yield and records what it waits for. A nested IEnumerator
		// runs at once as part of this routine; a yielded Coroutine is waited for.
		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.done = true; break; }
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { c.done = true; break; }
					continue;
				}
				object y = top.Current;
				c.frame = Time.frameCount;
				c.endOfFrame = false;
				c.until = 0;
				c.waitFor = null;
				if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
				if (y is WaitForSeconds w) c.until = Time.now + w.seconds;
				else if (y is WaitForEndOfFrame) c.endOfFrame = true;
				else if (y is Coroutine other) c.waitFor = other;
				return;
			}
			c.owner.routines.Remove(c);
			// A routine that waited for this one goes on in the same frame.
			for (int i = 0; i < coroutines.Count; i++)
				if (coroutines[i].waitFor == c && !coroutines[i].done) Step(coroutines[i]);
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			int n = coroutines.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine c = coroutines[i];
				if (c.done) continue;
				if (Object.IsNull(c.owner)) { c.done = true; continue; }
				if (c.endOfFrame != endOfFrame) continue;
				if (!endOfFrame && c.frame >= Time.frameCount) continue;
				if (c.waitFor != null && !c.waitFor.done) continue;
				if (Time.now < c.until) continue;
				Step(c);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			invokes.Add(new Invocation { owner = owner, method = method, time = Time.now + time });
		}

		static void RunInvokes()
		{
			int n = invokes.Count;
			for (int i = 0; i < n; i++)
			{
				Invocation inv = invokes[i];
				if (inv.done || Time.now < inv.time) continue;
				if (Object.IsNull(inv.owner)) { inv.done = true; continue; }
				inv.done = true;
				if (!Call(inv.owner, inv.method))
					Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
			}
		}

		// ---- Destroy and scene loads ----

		internal static void QueueDestroy(Object obj, float t)
		{
			if (t <= 0) pendingDestroy.Add(obj);
			else delayedDestroy.Add((Time.now + t, obj));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			switch (obj)
			{
				case GameObject g:
					List<GameObject> all = Hierarchy(g);
					foreach (GameObject x in all)
						foreach (Component c in x.components.ToArray())
							if (c.enabledState) { c.enabledState = false; Call(c, "OnDisable"); }
					foreach (GameObject x in all)
						foreach (Component c in x.components.ToArray())
							if (c.awoken && !c.destroyed) Call(c, "OnDestroy");
					foreach (GameObject x in all)
					{
						x.destroyed = true;
						foreach (Component c in x.components)
						{
							c.destroyed = true;
							if (c is MonoBehaviour b) b.StopAllCoroutines();
						}
					}
					Transform t = g.transform;
					t.parentT?.children.Remove(t);
					t.parentT = null;
					break;
				case Transform tr:
					Debug.LogError("Can't destroy Transform component of '" + tr.name + "'.");
					break;
				case Component c:
					if (c.enabledState) { c.enabledState = false; Call(c, "OnDisable"); }
					if (c.awoken) Call(c, "OnDestroy");
					c.go.components.Remove(c);
					c.destroyed = true;
					if (c is MonoBehaviour mb) mb.StopAllCoroutines();
					break;
				default:
					if (obj is ScriptableObject) Call(obj, "OnDestroy");
					obj.destroyed = true;
					break;
			}
		}

		static void FlushDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
		}

		static void EndOfFrame()
		{
			for (int i = delayedDestroy.Count - 1; i >= 0; i--)
				if (delayedDestroy[i].time <= Time.now)
				{
					pendingDestroy.Add(delayedDestroy[i].obj);
					delayedDestroy.RemoveAt(i);
				}
			FlushDestroys();
			if (SceneManager.pendingLoad >= 0)
			{
				int index = SceneManager.pendingLoad;
				SceneManager.pendingLoad = -1;
				foreach (GameObject g in objects.ToArray())
					if (!g.destroyed && g.transform.parentT == null && !g.keepOnLoad) DestroyNow(g);
				FlushDestroys();
				SceneManager.activeIndex = index;
				sceneBuilder?.Invoke(index);
				foreach (MonoBehaviour b in behaviours.ToArray())
					if (!b.destroyed && b.go.activeInHierarchy) Call(b, "OnLevelWasLoaded", index);
			}
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.done);
			invokes.RemoveAll(v => v.done);
		}
	}
}
