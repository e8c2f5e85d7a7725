// Stand-in for UnityEngine.Object (Unity engine): identity, names, destroyed-is-null, Destroy/Instantiate/Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int _nextId;
		readonly int _id = ++_nextId;
		internal string _name = "";
		internal bool _destroyed;

		public HideFlags hideFlags { get; set; }

		public string name
		{
			get { return this is Component c && c._go != null ? c._go._name : _name; }
			set { if (this is Component c && c._go != null) c._go._name = value; else _name = value; }
		}

		public int GetInstanceID() { return _id; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return _id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Destroyed at the end of the current (or next) frame, or after t seconds of game time.</summary>
		public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t); }
		/// <summary>
		/// A child object here keeps its whole root hierarchy; Unity instead warns and applies this
		/// only to root objects or components on root objects.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) Engine.KeepOnLoad(go.transform.root.gameObject);
		}

		public static Object Instantiate(Object original) { return Serializer.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Serializer.Clone(original, go => { go.transform.position = position; go.transform.rotation = rotation; });
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Serializer.Clone(original, null); }

		public static T FindObjectOfType<T>() where T : Object { var all = FindObjectsOfType(typeof(T)); return all.Length > 0 ? (T)all[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			foreach (var go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (var c in go._components) if (!c._destroyed && type.IsInstanceOfType(c)) result.Add(c);
			}
			return result.ToArray();
		}
	}
}
