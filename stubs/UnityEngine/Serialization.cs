// Stand-in for Unity's serializer (Unity engine): serialized fields, their defaults, copying for Instantiate, placeholders.
#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] are what Unity reads
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serializer
	{
		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
		static readonly HashSet<Type> _engineBases = new HashSet<Type>
		{
			typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject)
		};

		/// <summary>The fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
		/// Built-in engine components (namespace UnityEngine) keep all their own state.</summary>
		internal static FieldInfo[] Fields(Type type)
		{
			if (_fields.TryGetValue(type, out var found)) return found;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && !_engineBases.Contains(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsEngine(t)) { list.Add(f); continue; }
					if (f.IsInitOnly || f.IsNotSerialized || !IsSerializable(f.FieldType)) continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
				}
			return _fields[type] = list.ToArray();
		}

		/// <summary>A built-in engine type (namespace UnityEngine of this assembly).</summary>
		internal static bool IsEngine(Type t) { return t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly; }

		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
			// Any non-generic struct counts as serializable here, with or without [Serializable]
			// and including system structs such as DateTime, while Unity serializes a custom
			// struct only when it carries [Serializable].
			if (t.IsValueType) return !t.IsGenericType;
			return IsSerializableClass(t);
		}
		static bool IsElement(Type t) { return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(t); }
		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && (t.Attributes & TypeAttributes.Serializable) != 0 && !(t.Namespace ?? "").StartsWith("System")
				&& !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		/// <summary>As Unity after creating an object: null serialized lists/arrays become empty, strings "", [Serializable] classes new.</summary>
		internal static void SetDefaults(object obj, int depth = 0)
		{
			// Nesting stops below depth 8 here, while Unity's serializer goes down to a depth of
			// 10 before it stops and warns.
			if (depth > 7) return;
			foreach (var f in Fields(obj.GetType()))
			{
				if (IsEngine(f.DeclaringType)) continue;
				if (f.GetValue(obj) != null) continue;
				var v = DefaultValue(f.FieldType, depth);
				if (v != null) f.SetValue(obj, v);
			}
		}

		internal static object DefaultValue(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && IsSerializableClass(t) && depth < 7)
			{
				var v = Activator.CreateInstance(t, true);
				SetDefaults(v, depth + 1);
				return v;
			}
			return null;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Action<GameObject> place)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				var map = new Dictionary<object, object>();
				(original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
				CopyFields(original, copy, map, 0);
				copy._name = original.name + "(Clone)";
				if (copy is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
				if (copy is ScriptableObject so) so.Created();
				return copy;
			}
			var pairs = new Dictionary<object, object>();
			GameObject root;
			Engine.Suspend++;
			int assetMode = Engine.AssetMode;
			Engine.AssetMode = 0;
			try
			{
				root = CloneTree(srcGo, pairs);
				root._name = srcGo._name + "(Clone)";
				foreach (var kv in pairs)
					if (kv.Key is Component sc && !(sc is Transform))
					{
						(sc as ISerializationCallbackReceiver)?.OnBeforeSerialize();
						CopyFields(sc, kv.Value, pairs, 0);
						(kv.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
					}
				place?.Invoke(root);
			}
			finally { Engine.Suspend--; Engine.AssetMode = assetMode; }
			Engine.SyncTree(root);
			return (Object)pairs[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src._name) { layer = src.layer };
			go._activeSelf = src._activeSelf;
			var t = go.transform; var st = src.transform;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			map[src] = go; map[st] = t;
			foreach (var c in src._components)
			{
				if (c is Transform || c._destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (var child in st._children)
				if (!child._destroyed)
				{
					var cc = CloneTree(child.gameObject, map).transform;
					cc._parent = t; cc._changed = ++Transform._changes;
					t._children.Add(cc);
				}
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (depth > 7) return null;
			if (v is Array a)
			{
				var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (v is IList list && v.GetType().IsGenericType)
			{
				var nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in list) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (IsSerializableClass(v.GetType()))
			{
				// The copy is made as the value's runtime type, so a derived class keeps its own
				// fields; without [SerializeReference], Unity rebuilds a plain class field as the
				// field's declared type.
				var copy = Activator.CreateInstance(v.GetType(), true);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return v;
		}
	}

	/// <summary>
	/// The stand-in's own helper (not Unity's): fills a component's null serialized fields of UnityEngine.Object types with blanks,
	/// as a scene or prefab whose art is missing would hold. A component-typed field gets a child GameObject (named after the
	/// field) holding that component, filled the same way (to a depth of 3); a GameObject/Transform field gets a blank child;
	/// a ScriptableObject or other asset type gets a blank instance named after the field.
	/// </summary>
	public static class Placeholders
	{
		public static void Fill(Component component) { Fill(component, 0); }

		static void Fill(Component component, int depth)
		{
			if (depth > 3 || component == null) return;
			var go = component.gameObject;
			Engine.Suspend++;
			try
			{
				foreach (var f in Serializer.Fields(component.GetType()))
				{
					var t = f.FieldType;
					if (!typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t == typeof(Object) || t == typeof(Component) || f.GetValue(component) != null)
						continue;
					if (Serializer.IsEngine(f.DeclaringType)) continue;
					object value;
					if (t == typeof(GameObject) || t == typeof(Transform) || typeof(Component).IsAssignableFrom(t))
					{
						int mode = Engine.AssetMode;
						Engine.AssetMode = go._isAsset ? 1 : 0;
						var child = new GameObject(f.Name);
						Engine.AssetMode = mode;
						child.transform.SetParent(go.transform, false);
						if (t == typeof(GameObject)) value = child;
						else if (t == typeof(Transform)) value = child.transform;
						else { var c = child.AddComponent(t); Fill(c, depth + 1); value = c; }
					}
					else if (typeof(ScriptableObject).IsAssignableFrom(t)) value = ScriptableObject.CreateInstance(t);
					else value = Activator.CreateInstance(t, true);
					((Object)value).name = f.Name;
					f.SetValue(component, value);
				}
			}
			finally { Engine.Suspend--; }
			if (depth == 0) Engine.SyncTree(go);
		}
	}
}
