// Stand-in for UnityEngine.Transform (Unity engine): hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		internal Transform() { }

		/// <summary>Change stamps: every local change (position, rotation, scale, parent) takes the next number, so a value
		/// computed from the world transform (Collider.bounds) stays good while <c>WorldStamp</c> is not above the number it was made at.</summary>
		internal static long _changes;
		internal long _changed = ++_changes;
		internal long WorldStamp { get { long s = 0; for (var t = this; t != null; t = t._parent) s = System.Math.Max(s, t._changed); return s; } }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; _changed = ++_changes; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value.Normalized(); _changed = ++_changes; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; _changed = ++_changes; } }
		public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); _changed = ++_changes; } }

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// This multiplies the scales along the chain and ignores the rotations between levels;
		/// Unity derives lossyScale from the world matrix, which includes rotated parents.
		/// </summary>
		public Vector3 lossyScale { get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); } }

		/// <summary>
		/// This is read-only here; in Unity, forward also has a setter that turns the transform to
		/// face the given direction.
		/// </summary>
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var local = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
			return _parent == null ? local : _parent.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null) p = _parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(_localRotation) * (p - _localPosition), _localScale);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		internal Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }
		static Vector3 Div(Vector3 a, Vector3 s)
		{
			return new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);
		}

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if (p == _parent) return;
			var pos = position; var rot = rotation; var scale = lossyScale;
			_parent?._children.Remove(this);
			_parent = p;
			_changed = ++_changes;
			p?._children.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				_localScale = p == null ? scale : Div(scale, p.lossyScale);
			}
			Engine.SyncTree(gameObject);
		}
		public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }
		/// <summary>
		/// This does nothing for a root transform; Unity also reorders root objects within the
		/// scene.
		/// </summary>
		public void SetAsLastSibling() { if (_parent != null && _parent._children.Remove(this)) _parent._children.Add(this); }

		/// <summary>Finds a child by name, or a descendant by path "a/b/c"; inactive children too.</summary>
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				if (part == "") continue;
				if (part == "..") { t = t._parent; if (t == null) return null; continue; }
				Transform found = null;
				foreach (var c in t._children) if (!c._destroyed && c.gameObject._name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }
	}
}
