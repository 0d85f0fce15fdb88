// Stand-in for Unity's Transform and RectTransform (no rendering): hierarchy, Find, sibling order, simple positions.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable<Transform>
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 _localPosition, _localScale = Vector3.one;
		internal Quaternion _localRotation;

		public Transform parent { get => _parent; set => SetParent(value); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator<Transform> GetEnumerator() => ((IEnumerable<Transform>)children.ToArray()).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
		public Vector3 position
		{
			// Only adds the parent's position; Unity also applies the parent's rotation and scale,
			// which this stub ignores here and in TransformPoint.
			get => _parent == null ? _localPosition : _parent.position + _localPosition;
			set => _localPosition = _parent == null ? value : value - _parent.position;
		}
		public Vector3 localScale { get => _localScale; set => _localScale = value; }
		public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
		public Vector3 localEulerAngles { get => _localRotation.euler; set => _localRotation.euler = value; }
		public Quaternion rotation
		{
			get => new Quaternion { euler = eulerAngles };
			set => eulerAngles = value.euler;
		}
		public Vector3 eulerAngles
		{
			// Adds the parent's Euler angles component by component, where Unity composes the two
			// rotations.
			get => _parent == null ? _localRotation.euler : _parent.eulerAngles + _localRotation.euler;
			set => _localRotation.euler = _parent == null ? value : value - _parent.eulerAngles;
		}
		public Vector3 TransformPoint(Vector3 p) => position + p;
		public Vector3 InverseTransformPoint(Vector3 p) => p - position;
		/// <summary>
		/// The space argument is ignored and the move is always along world axes, while Unity moves
		/// along the local axes for Space.Self.
		/// </summary>
		public void Translate(Vector3 v, Space space = Space.Self) => position += v;

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			var world = position;
			var was = Messages.ActiveStates(go);
			SetParentRaw(p);
			if (worldPositionStays) position = world;
			Messages.ApplyActiveChanges(was);
		}
		internal void SetParentRaw(Transform p)
		{
			if (_parent != null) _parent.children.Remove(this);
			else PlayerLoop.roots.Remove(go);
			_parent = p;
			if (p != null) p.children.Add(this);
			else if (go.inScene && !go.destroyed) PlayerLoop.roots.Add(go);
		}
		public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

		List<Transform> Siblings => _parent?.children;
		/// <summary>
		/// A root gives 0 here, while Unity gives its index among the scene's root objects.
		/// </summary>
		public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? 0;
		public void SetSiblingIndex(int index)
		{
			var s = Siblings;
			if (s == null) return;
			s.Remove(this);
			s.Insert(Mathf.Clamp(index, 0, s.Count), this);
		}
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		// By child name or "a/b" path, inactive children too; on a placeholder, missing children are made blank.
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				var next = t.children.FirstOrDefault(c => c.go._name == part);
				if (next == null && t.go.placeholder) next = Placeholders.Child(t.go, part)._t;
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		internal Transform FindPlain(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
				if ((t = t.children.FirstOrDefault(c => c.go._name == part)) == null) return null;
			return t;
		}
		public Transform FindChild(string path) => Find(path);
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100, 100);

		public Vector2 anchoredPosition
		{
			get => new Vector2(_localPosition.x, _localPosition.y);
			set => _localPosition = new Vector3(value.x, value.y, _localPosition.z);
		}
		public Vector2 offsetMin
		{
			get => anchoredPosition - Mul(sizeDelta, pivot);
			set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Mul(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + Mul(sizeDelta, Vector2.one - pivot);
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Mul(d, pivot); }
		}
		static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

		// The size follows the anchors inside the parent's rect (the screen at the top).
		public Rect rect
		{
			get
			{
				// A root canvas covers the screen.
				if (_parent == null && go.GetComponents<Canvas>().Length > 0) return new Rect(-pivot.x * Screen.width, -pivot.y * Screen.height, Screen.width, Screen.height);
				var ps = _parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
				var size = Mul(ps, anchorMax - anchorMin) + sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}
}
