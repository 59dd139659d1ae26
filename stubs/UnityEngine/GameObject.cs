// Stand-in for UnityEngine.GameObject: components (a Transform first), activation with Awake/OnEnable/OnDisable, messages, Find.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool keepOnLoad;

		/// <summary>
		/// Any int is stored here, whereas Unity's layer setter refuses a value outside 0 to 31 and
		/// logs an error.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string is accepted here, whereas Unity's tag setter throws for a tag that is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		public bool isStatic;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			components.Add(Create<Transform>(this));
			Host.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		// Makes a component with its gameObject already set, so constructors may use it.
		internal static T Create<T>(GameObject owner) where T : Component { return (T)Create(typeof(T), owner); }
		internal static Component Create(Type type, GameObject owner)
		{
			Component c = (Component)RuntimeHelpers.GetUninitializedObject(type);
			c.go = owner;
			type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
			return c;
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentT)
					if (!t.go.activeFlag) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			// A destroyed object silently ignores the call here, whereas Unity throws a
			// MissingReferenceException.
			if (activeFlag == value || destroyed) return;
			bool was = activeInHierarchy;
			activeFlag = value;
			if (was != activeInHierarchy) Host.HierarchyActiveChanged(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(transform)) transform.ReplaceWith((Transform)Create(type, this));
				return transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			Component c = Create(type, this);
			components.Add(c);
			Cloner.FillSerialized(c);
			Host.Added(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t) return t;
			return default;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			Collect(transform, includeInactive || activeInHierarchy, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool active, bool includeInactive, List<T> list)
		{
			if (!active && !includeInactive) return;
			foreach (Component c in t.go.components)
				if (c is T x) list.Add(x);
			foreach (Transform child in t.children)
				Collect(child, includeInactive || child.go.activeFlag, includeInactive, list);
		}

		// Sends to this object and every active child.
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			foreach (GameObject g in Host.Hierarchy(this))
				if (g.activeInHierarchy && Host.SendMessage(g, methodName, value)) any = true;
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		// Finds an active object by name, or by a path "root/child/grandchild".
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			foreach (GameObject g in Host.LiveObjects())
			{
				if (!g.activeInHierarchy) continue;
				if (parts.Length == 1 && g.name == name) return g;
				if (parts.Length > 1 && g.transform.parentT == null && g.name == parts[0])
				{
					Transform t = g.transform.Find(name.Substring(parts[0].Length + 1));
					if (t != null && t.go.activeInHierarchy) return t.go;
				}
			}
			return null;
		}
	}
}
