// Stand-in for Unity's prefab machinery (no rendering): Instantiate's deep copy and blank placeholder prefabs for missing art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly stubs = typeof(Object).Assembly;
		static readonly Type[] core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform), typeof(RectTransform) };

		internal static bool IsSerializableClass(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
			&& (t.IsDefined(typeof(SerializableAttribute), false) || IsStandIn(t)) && !t.IsArray && !(t.IsGenericType && t.Namespace == "System.Collections.Generic");

		// UnityEngine's own classes (stand-ins) are copied whole.
		internal static bool IsStandIn(Type t) => t.Assembly == stubs && (t.Namespace ?? "").StartsWith("UnityEngine") || t.Namespace == "TMPro";

		// The fields Unity would serialize: public or [SerializeField], through base classes (every field of the stand-ins' own classes).
		internal static FieldInfo[] SerializedFields(Type type)
		{
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(type, out var fs)) return fs;
				var list = new List<FieldInfo>();
				for (var t = type; t != null && t != typeof(object) && !core.Contains(t); t = t.BaseType)
					foreach (var f in t.GetFields(All))
						if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
							&& (IsStandIn(t) || f.IsPublic || f.IsDefined(typeof(SerializeField))))
							list.Add(f);
				return fieldCache[type] = list.ToArray();
			}
		}

		internal static GameObject CloneTree(GameObject original, out Dictionary<object, object> map)
		{
			map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var copy = CopyObjects(original, null, map);
			copy._name = original._name + "(Clone)";
			copy._t._localPosition = original._t.position;
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			foreach (var g in copy.Tree().ToList())
				foreach (var c in g.comps.ToArray()) if (!(c is Transform)) Messages.Awaken(c);
			return copy;
		}

		static GameObject CopyObjects(GameObject o, Transform parent, Dictionary<object, object> map)
		{
			var g = new GameObject(o._name, true) { layer = o.layer, placeholder = o.placeholder, activeSelfField = o.activeSelfField };
			map[o] = g;
			map[o._t] = g._t;
			var (s, d) = (o._t, g._t);
			d._localPosition = s._localPosition; d._localScale = s._localScale; d._localRotation = s._localRotation;
			d.anchorMin = s.anchorMin; d.anchorMax = s.anchorMax; d.pivot = s.pivot; d.sizeDelta = s.sizeDelta;
			if (parent != null) g._t.SetParentRaw(parent);
			foreach (var c in o.comps)
				if (!(c is Transform) && !c.destroyed)
				{
					var n = g.AddRaw(c.GetType());
					if (c is Behaviour b) ((Behaviour)n).enabledRaw = b.enabledRaw;
					map[c] = n;
				}
			foreach (var ch in o._t.children) CopyObjects(ch.go, g._t, map);
			return g;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (var f in SerializedFields(from.GetType()))
				if (TryCopy(f.GetValue(from), f.FieldType, map, out var v)) f.SetValue(to, v);
		}

		// A value as the copy holds it: references into the copied tree point at the copies, collections and
		// serializable classes are copied; what Unity would not serialize is left as the fresh object has it.
		static bool TryCopy(object v, Type declared, Dictionary<object, object> map, out object result)
		{
			result = v;
			// Any struct value is carried over as it is, even one whose type lacks [Serializable];
			// Unity would not serialize such a field and the clone would keep it as a fresh object
			// has it.
			if (v == null || v is string || declared.IsValueType && v.GetType().IsValueType) return true;
			if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
			if (v is Delegate) return false;
			if (map.TryGetValue(v, out var done)) { result = done; return true; }
			var t = v.GetType();
			if (t.IsArray)
			{
				var a = (Array)v;
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), t.GetElementType(), map, out var e)) na.SetValue(e, i);
				result = na;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var et = t.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				if (!typeof(Delegate).IsAssignableFrom(et))
					foreach (var e in (IList)v) nl.Add(TryCopy(e, et, map, out var ce) ? ce : null);
				result = nl;
				return true;
			}
			if (!IsSerializableClass(t)) return false;
			var n = RuntimeHelpers.GetUninitializedObject(t);
			var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null) n = ctor.Invoke(null);
			// Through the map, a class value shared by two fields stays shared in the copy,
			// whereas Unity's serializer gives each field its own copy unless the field is marked
			// [SerializeReference].
			map[v] = n;
			CopyFields(v, n, map);
			result = n;
			return true;
		}
	}

	static class Placeholders
	{
		static int depth;
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		internal static GameObject Prefab(string path)
		{
			if (prefabs.TryGetValue(path, out var g) && g) return g;
			g = new GameObject(path.Split('/').Last(), false) { placeholder = true };
			return prefabs[path] = g;
		}
		internal static void Clear() => prefabs.Clear();

		internal static bool CanAdd(Type t) => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters;

		internal static GameObject Child(GameObject parent, string name)
		{
			var g = new GameObject(name, false) { placeholder = true, inScene = parent.inScene };
			g._t.SetParentRaw(parent._t);
			return g;
		}

		// Null GameObject/Component fields of a component on a placeholder get blank children named after the field.
		internal static void Fill(Component c)
		{
			if (Cloner.IsStandIn(c.GetType()) || depth > 3) return;
			depth++;
			try
			{
				foreach (var f in Cloner.SerializedFields(c.GetType()))
				{
					var ft = f.FieldType;
					if (Cloner.IsStandIn(f.DeclaringType) || f.GetValue(c) as Object != null || !(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))) continue;
					if (ft != typeof(GameObject) && !CanAdd(ft)) continue;
					var child = c.transform.FindPlain(f.Name)?.go ?? Child(c.go, f.Name);
					f.SetValue(c, ft == typeof(GameObject) ? child : (object)child.GetComponent(ft));
				}
			}
			finally { depth--; }
		}
	}
}
