// Stand-in for Unity's Object, GameObject and Component hierarchy (no rendering): messages by reflection, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		internal string _name;
		public string name
		{
			get => this is Component c && c.go != null ? c.go._name : _name;
			set { if (this is Component c && c.go != null) c.go._name = value; else _name = value; }
		}
		static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

		public static void Destroy(Object o) { if (Alive(o)) PlayerLoop.pendingDestroy.Add(o); }
		public static void DestroyImmediate(Object o)
		{
			if (!Alive(o)) return;
			// Destroying a Transform takes its whole GameObject down here; Unity refuses to
			// destroy a Transform component and logs an error instead.
			if (o is GameObject g) g.DestroyTree();
			else if (o is Transform t) t.go.DestroyTree();
			else if (o is Component c) c.go.RemoveComponent(c);
			else o.destroyed = true;
		}
		/// <summary>
		/// A null original fails with a NullReferenceException at the MemberwiseClone below, where
		/// Unity throws an ArgumentException.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			if (original is GameObject g) return (T)(Object)Cloner.CloneTree(g, out _);
			if (original is Component c)
			{
				Cloner.CloneTree(c.go, out var map);
				return (T)map[c];
			}
			// Other objects, such as a ScriptableObject or TextAsset, are copied shallowly and
			// keep their name: the copy shares lists, arrays and class values with the original.
			// Unity copies their serialized data and appends "(Clone)" to the name.
			var copy = (T)original.MemberwiseClone();
			copy.destroyed = false;
			return copy;
		}
		public static T FindObjectOfType<T>() where T : Object => PlayerLoop.SceneComponents().OfType<T>().FirstOrDefault();
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal readonly RectTransform _t;
		internal bool activeSelfField = true, placeholder, inScene;
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool inScene)
		{
			_name = name;
			this.inScene = inScene;
			// Every object gets a RectTransform, where Unity gives a plain Transform unless a UI
			// component needs one, so GetComponent<RectTransform>() succeeds here on any object.
			_t = new RectTransform { go = this };
			comps.Add(_t);
			if (inScene) PlayerLoop.roots.Add(this);
		}

		public Transform transform => _t;
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfField;
		public bool activeInHierarchy => activeSelfField && (_t._parent == null || _t._parent.go.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (value == activeSelfField || destroyed) return;
			var was = Messages.ActiveStates(this);
			activeSelfField = value;
			Messages.ApplyActiveChanges(was);
		}

		// Components
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = AddRaw(type);
			Messages.InitFields(c);
			if (placeholder) Placeholders.Fill(c);
			Messages.Awaken(c);
			return c;
		}
		internal Component AddRaw(Type type)
		{
			// Any Transform type hands back the object's own RectTransform; Unity rejects a second
			// plain Transform with an error and returns null.
			if (typeof(Transform).IsAssignableFrom(type)) return _t;
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			return c;
		}
		Component Find(Type type) => comps.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public Component GetComponent(Type type)
		{
			var c = Find(type);
			// On a placeholder a missing component is added on request, so lookups on blank
			// prefabs give a component where Unity would give null.
			if (c == null && placeholder && Placeholders.CanAdd(type)) c = AddComponent(type);
			return c;
		}
		public T GetComponent<T>() => GetComponent(typeof(T)) is T t ? t : default;
		public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var found = Tree(includeInactive).SelectMany(g => g.comps).Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
			return found != null || !placeholder ? found : GetComponent<T>();
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.comps).Where(c => !c.destroyed).OfType<T>().ToArray();
		public T GetComponentInParent<T>()
		{
			for (Transform t = _t; t != null; t = t._parent)
				if (t.go.activeInHierarchy && t.go.GetComponents<T>().FirstOrDefault() is T found) return found;
			return default;
		}
		// This object and its descendants, depth first (inactive ones skipped unless asked for).
		internal IEnumerable<GameObject> Tree(bool includeInactive = true)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var ch in _t.children.ToArray())
				foreach (var g in ch.go.Tree(includeInactive)) yield return g;
		}

		public void SendMessage(string method) => SendMessage(method, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string method, object value) => SendMessage(method, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string method, SendMessageOptions options) => SendMessage(method, null, options);
		// Every component of an active object gets it, disabled ones too (as in Unity).
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			bool any = false;
			foreach (var c in comps.ToArray()) if (!c.destroyed) any |= Messages.Send(c, method, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (var root in PlayerLoop.Roots())
			{
				if (!root.activeSelfField) continue;
				if (name.StartsWith("/")) { if (root.FindPath(name.Substring(1)) is GameObject f) return f; continue; }
				foreach (var g in root.Tree(false))
					if (g.FindPath(name) is GameObject f) return f;
			}
			return null;
		}
		GameObject FindPath(string path)
		{
			var parts = path.Split('/');
			if (_name != parts[0]) return null;
			var t = parts.Length == 1 ? _t : _t.FindPlain(string.Join("/", parts.Skip(1)));
			return t != null && t.go.activeInHierarchy ? t.go : null;
		}

		internal void RemoveComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is Behaviour b && b.enabled && activeInHierarchy && c.awoken && inScene) Messages.Send(c, "OnDisable", null);
			if (c.awoken) Messages.Send(c, "OnDestroy", null);
			c.destroyed = true;
			comps.Remove(c);
			PlayerLoop.Forget(c);
		}
		internal void DestroyTree()
		{
			if (destroyed) return;
			if (activeInHierarchy)
				foreach (var g in Tree(false).ToList())
					foreach (var c in g.comps.ToArray())
						if (c is Behaviour b && b.enabled && c.awoken && inScene) Messages.Send(c, "OnDisable", null);
			foreach (var g in Tree().Reverse().ToList())
			{
				foreach (var c in g.comps.ToArray())
				{
					if (c.awoken && !c.destroyed) Messages.Send(c, "OnDestroy", null);
					c.destroyed = true;
					PlayerLoop.Forget(c);
				}
				g.destroyed = true;
			}
			_t.SetParentRaw(null);
			PlayerLoop.roots.Remove(this);
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, started;
		public GameObject gameObject => go;
		public Transform transform => go?._t;
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public void SendMessage(string method) => go.SendMessage(method);
		public void SendMessage(string method, object value) => go.SendMessage(method, value);
		public void SendMessage(string method, SendMessageOptions options) => go.SendMessage(method, options);
		public void SendMessage(string method, object value, SendMessageOptions options) => go.SendMessage(method, value, options);
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (go != null && go.inScene && go.activeInHierarchy && !destroyed)
				{
					if (value && !awoken) Messages.Awaken(this);
					else Messages.Send(this, value ? "OnEnable" : "OnDisable", null);
				}
			}
		}
		internal bool enabledRaw { get => _enabled; set => _enabled = value; }
		public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
		public void StopCoroutine(IEnumerator routine) { if (routine != null) Coroutines.Stop(this, routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, routine); }
	}

	public class ScriptableObject : Object { }

	// Finds Unity messages (private too, through base classes) by name and calls them; runs Awake/OnEnable/OnDisable.
	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		static MethodInfo Lookup(Type type, string name)
		{
			lock (cache)
			{
				if (cache.TryGetValue((type, name), out var found)) return found;
				MethodInfo m = null;
				for (var t = type; t != null && m == null && t != typeof(Component); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
						.OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
				return cache[(type, name)] = m;
			}
		}

		// Calls c.name(arg) (or c.name() when it takes no argument); an exception is logged, as Unity does.
		internal static bool Send(Component c, string name, object arg)
		{
			var m = Lookup(c.GetType(), name);
			if (m == null) return false;
			var ps = m.GetParameters();
			try
			{
				var result = m.Invoke(c, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
				if (result is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { PlayerLoop.Report(e.InnerException); }
			catch (ArgumentException e) { PlayerLoop.Report(e); }
			return true;
		}

		// Awake (once), then OnEnable when the component is live (in the scene and active).
		internal static void Awaken(Component c)
		{
			var g = c.go;
			if (!g.inScene || !g.activeInHierarchy || c.destroyed) return;
			if (!c.awoken) { c.awoken = true; PlayerLoop.Track(c); Send(c, "Awake", null); }
			if (!c.destroyed && c is Behaviour b && b.enabled) Send(c, "OnEnable", null);
		}

		internal static List<(GameObject, bool)> ActiveStates(GameObject root) => root.Tree().Select(g => (g, g.activeInHierarchy)).ToList();
		internal static void ApplyActiveChanges(List<(GameObject, bool)> before)
		{
			foreach (var (g, was) in before)
			{
				if (g.destroyed || !g.inScene || g.activeInHierarchy == was) continue;
				foreach (var c in g.comps.ToArray())
				{
					if (c.destroyed || c.go != g) continue;
					if (was)
					{
						if (c is Behaviour b && b.enabled && c.awoken) Send(c, "OnDisable", null);
						if (c is MonoBehaviour m) Coroutines.Stop(m, null);
					}
					else if (!c.awoken || c is Behaviour b && b.enabled) Awaken(c);
				}
			}
		}

		// Serialized fields start as Unity's serializer leaves them: strings "", lists and arrays empty,
		// [Serializable] classes made.
		internal static void InitFields(Component c)
		{
			foreach (var f in Cloner.SerializedFields(c.GetType()))
			{
				if (Cloner.IsStandIn(f.DeclaringType) || f.GetValue(c) != null) continue;
				var ft = f.FieldType;
				if (ft == typeof(string)) f.SetValue(c, "");
				else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
				else if (Cloner.IsSerializableClass(ft) && !ft.IsAbstract && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					f.SetValue(c, Activator.CreateInstance(ft, true));
			}
		}
	}
}
