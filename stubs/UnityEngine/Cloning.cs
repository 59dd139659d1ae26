// Stand-in for Unity's serializer (not a Unity type): Instantiate's copy of serialized fields, and never-null serialized plain fields.
#pragma warning disable SYSLIB0050 // [Serializable] and [NonSerialized] are what Unity's serializer reads
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// What is copied: for the game's types the fields Unity serializes (public or [SerializeField],
	// not static, readonly or [NonSerialized]); for the stand-ins' own types every field. Lists,
	// arrays and [Serializable] plain classes are copied deeply; references to objects of the
	// cloned hierarchy point at the clone's counterparts. Other fields keep the new instance's
	// initial values, as a freshly deserialized object does.
	internal static class Cloner
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 10;
		static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> gameFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly engine = typeof(Object).Assembly;

		// With a parent and no pose the clone keeps the original's local values under the parent.
		internal static Object Instantiate(Object original, Transform parent, (Vector3 pos, Quaternion rot)? pose)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = Build(src, map);
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component c)
				{
					CopyFields(c, kv.Value, map, 0);
					FillSerialized(kv.Value);
				}
			root.name = src.name + "(Clone)";

			Transform t = root.transform, st = src.transform;
			if (parent != null)
			{
				t.parentT = parent;
				parent.children.Add(t);
			}
			if (pose != null)
			{
				t.position = pose.Value.pos;
				t.rotation = pose.Value.rot;
			}
			else if (parent == null)
			{
				t.position = st.position;
				t.rotation = st.rotation;
				t.localScl = st.lossyScale;
			}
			if (root.activeInHierarchy) Host.HierarchyActiveChanged(root);
			return original is GameObject ? root : map[original];
		}

		// Makes the clone's objects, transforms and components (not yet awake, fields not yet copied).
		static GameObject Build(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name);
			g.activeFlag = src.activeFlag;
			g.layer = src.layer;
			g.tag = src.tag;
			g.isStatic = src.isStatic;
			map[src] = g;
			Transform st = src.transform;
			if (st.GetType() != typeof(Transform)) g.transform.ReplaceWith((Transform)GameObject.Create(st.GetType(), g));
			Transform nt = g.transform;
			nt.localPos = st.localPos;
			nt.localRot = st.localRot;
			nt.localScl = st.localScl;
			map[st] = nt;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				Component n = GameObject.Create(c.GetType(), g);
				if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
				g.components.Add(n);
				map[c] = n;
				Host.Track(n);
			}
			foreach (Transform child in st.children)
			{
				Transform ct = Build(child.go, map).transform;
				ct.parentT = nt;
				nt.children.Add(ct);
			}
			return g;
		}

		// ScriptableObjects and other assets: a copy of the original with its lists and plain classes copied.
		static Object CloneAsset(Object original)
		{
			Object copy = original.RawClone();
			CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { { original, copy } }, 0);
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject)
			{
				FillSerialized(copy);
				Host.Call(copy, "Awake");
				Host.Call(copy, "OnEnable");
			}
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in CopiedFields(from.GetType()))
				if (TryCopy(f.GetValue(from), f.DeclaringType.Assembly == engine, map, depth, out object v))
					f.SetValue(to, v);
		}

		static bool TryCopy(object value, bool engineField, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null || value is string || value.GetType().IsValueType) return true;
			if (value is Object o)
			{
				if (map.TryGetValue(o, out Object mapped)) copy = mapped;
				return true;
			}
			if (depth >= MaxDepth || value is Delegate) return false;
			Type type = value.GetType();
			if (value is Array a)
			{
				Array na = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					if (TryCopy(a.GetValue(i), engineField, map, depth + 1, out object e)) na.SetValue(e, i);
				copy = na;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					if (TryCopy(item, engineField, map, depth + 1, out object e)) list.Add(e);
				copy = list;
				return true;
			}
			if (IsSystemType(type) || !(engineField || IsPlainClass(type))) return false;
			copy = New(type);
			CopyFields(value, copy, map, depth + 1);
			return true;
		}

		static bool Serializable(Type t) { return (t.Attributes & TypeAttributes.Serializable) != 0; }

		static bool IsSystemType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("System"); }

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object);
		}

		static FieldInfo[] CopiedFields(Type type)
		{
			if (copiedFields.TryGetValue(type, out FieldInfo[] found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsNotSerialized && (t.Assembly == engine || IsSerialized(f))) list.Add(f);
			return copiedFields[type] = list.ToArray();
		}

		static bool IsSerialized(FieldInfo f)
		{
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized && !f.IsLiteral;
		}

		static object New(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		// The game's serialized fields that are null get what Unity's serializer would give: "" for a
		// string, an empty list or array, a new [Serializable] plain class (filled in turn, depth-limited).
		internal static void FillSerialized(object o) { Fill(o, 0); }

		static void Fill(object o, int depth)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in GameFields(o.GetType()))
			{
				Type t = f.FieldType;
				object v = f.GetValue(o);
				if (v == null)
				{
					if (t == typeof(string)) v = "";
					else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
					else if (IsPlainClass(t)) v = New(t);
					else continue;
					f.SetValue(o, v);
				}
				if (IsPlainClass(t)) Fill(v, depth + 1);
			}
		}

		// A class Unity serializes by value: the game's [Serializable] classes, and of the engine's
		// AnimationCurve, Gradient and UnityEvents.
		static bool IsPlainClass(Type t)
		{
			if (!t.IsClass || t.IsAbstract || t.IsArray || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (t.Assembly == engine) return t == typeof(AnimationCurve) || t == typeof(Gradient) || t.BaseType.Namespace == "UnityEngine.Events" || t.Namespace == "UnityEngine.Events";
			return Serializable(t) && !IsSystemType(t);
		}

		static FieldInfo[] GameFields(Type type)
		{
			if (gameFields.TryGetValue(type, out FieldInfo[] found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
				if (t.Assembly != engine)
					foreach (FieldInfo f in t.GetFields(Declared))
						if (IsSerialized(f)) list.Add(f);
			return gameFields[type] = list.ToArray();
		}
	}
}
