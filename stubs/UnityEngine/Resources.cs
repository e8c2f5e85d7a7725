// Stand-in for UnityEngine.Resources, ResourceRequest and TextAsset (Unity engine): assets read from the Resources folder beside the binaries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Assets under <c>Resources/</c> beside the binaries (AppContext.BaseDirectory); paths without extension, any case.
	/// <c>.json</c>: one asset; <c>"$type"</c> names the class (any loaded assembly), the other members set serialized fields by name;
	/// a UnityEngine.Object field holds another asset's path (in a prefab, "./a/b" names the
	/// object at that path inside the same prefab); lists are arrays; [Serializable] values are objects (a "$type" member may name a
	/// subclass); vectors/colours are objects or arrays. A GameObject asset: "name", "layer" (number or name), "active",
	/// "localPosition", "localEulerAngles", "localScale", "components" (each with "$type" and fields) and "children" (GameObjects).
	/// <c>.txt/.xml/.bytes</c>: TextAsset. <c>.png</c>: a blank Texture2D (or Sprite) named after the file. A GameObject or
	/// component path without a file gives a blank placeholder GameObject holding that component (Placeholders.Fill); any other
	/// art type a blank of that type; data (ScriptableObject, TextAsset) without a file is null. The same path gives the same
	/// object: every loaded asset stays in use (it may be referenced by live objects), so UnloadUnusedAssets keeps them.
	/// </summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
		static SortedDictionary<string, string> _index;
		static readonly JsonDocumentOptions JsonOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		static SortedDictionary<string, string> Index
		{
			get
			{
				if (_index != null) return _index;
				_index = new SortedDictionary<string, string>(StringComparer.Ordinal);
				if (Directory.Exists(Root))
					foreach (var file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories))
					{
						var ext = Path.GetExtension(file).ToLowerInvariant();
						if (ext != ".json" && ext != ".txt" && ext != ".xml" && ext != ".bytes" && ext != ".png") continue;
						var key = Key(Path.ChangeExtension(Path.GetRelativePath(Root, file), null));
						if (!_index.ContainsKey(key) || ext == ".json") _index[key] = file;
					}
				return _index;
			}
		}

		static string Key(string path) { return path.Replace('\\', '/').Trim('/').ToLowerInvariant(); }

		internal static void ClearCache() { _cache.Clear(); _index = null; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			var type = systemTypeInstance ?? typeof(Object);
			var key = Key(path);
			if (Index.TryGetValue(key, out var file)) return Pick(LoadFile(key, file, type == typeof(Sprite)), type);
			// Unity returns null when no asset exists at the path; here a GameObject or component
			// request gets a placeholder instead.
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return Pick(Placeholder(key, path, type), type);
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(TextAsset) || type.IsAbstract) return null;
			if (!_cache.TryGetValue(key + "#" + type.Name, out var blank))
			{
				blank = (Object)Activator.CreateInstance(type, true);
				blank.name = Path.GetFileName(path);
				_cache[key + "#" + type.Name] = blank;
			}
			return blank;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var prefix = Key(path ?? "");
			var result = new List<T>();
			foreach (var kv in Index.ToArray())
			{
				if (prefix != "" && kv.Key != prefix && !kv.Key.StartsWith(prefix + "/")) continue;
				if (kv.Value.EndsWith(".json", StringComparison.OrdinalIgnoreCase) && !_cache.ContainsKey(kv.Key))
				{
					var t = PeekType(kv.Value);
					bool prefab = t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
					if (t == null || !(typeof(T).IsAssignableFrom(t) || prefab && (typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(GameObject))))
						continue;
				}
				if (Load(kv.Key, typeof(T)) is T asset) result.Add(asset);
			}
			return result.ToArray();
		}

		/// <summary>
		/// The asset is loaded at once inside this call, unlike Unity, where the request's asset is
		/// ready only once the operation is done.
		/// </summary>
		public static ResourceRequest LoadAsync(string path) { return (ResourceRequest)Engine.Pending(new ResourceRequest { asset = Load(path) }); }

		public static AsyncOperation UnloadUnusedAssets() { return Engine.Pending(new AsyncOperation()); }

		static Object Pick(Object asset, Type type)
		{
			if (asset == null || type.IsInstanceOfType(asset)) return asset;
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		static Object Placeholder(string key, string path, Type type)
		{
			if (!_cache.TryGetValue(key, out var asset))
			{
				Engine.AssetMode++;
				try { asset = new GameObject(Path.GetFileName(path.TrimEnd('/'))); }
				finally { Engine.AssetMode--; }
				_cache[key] = asset;
			}
			var go = (GameObject)asset;
			if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform) && go.GetComponent(type) == null)
				Placeholders.Fill(go.AddComponent(type));
			return go;
		}

		// ---- files ----

		static Object LoadFile(string key, string file, bool sprite)
		{
			var ext = Path.GetExtension(file).ToLowerInvariant();
			var name = Path.GetFileNameWithoutExtension(file);
			if (ext == ".png")
			{
				// The image file is never read, so the texture has width and height 0 and no
				// pixels, unlike Unity, which imports the picture.
				if (!_cache.TryGetValue(key, out var tex)) _cache[key] = tex = new Texture2D(0, 0) { name = name };
				if (!sprite) return tex;
				if (!_cache.TryGetValue(key + "#sprite", out var sp)) _cache[key + "#sprite"] = sp = Sprite.Create((Texture2D)tex);
				return sp;
			}
			if (_cache.TryGetValue(key, out var cached)) return cached;
			if (ext != ".json")
			{
				var bytes = File.ReadAllBytes(file);
				return _cache[key] = new TextAsset(bytes) { name = name };
			}
			using (var doc = JsonDocument.Parse(File.ReadAllText(file), JsonOptions))
			{
				var root = doc.RootElement;
				var type = root.TryGetProperty("$type", out var tn) ? FindType(tn.GetString()) : null;
				if (type == null) { Debug.LogError("Resources: " + file + " names no known \"$type\""); return null; }
				var pending = new List<(object target, JsonElement json, GameObject prefab)>();
				Object asset;
				Engine.AssetMode++;
				try
				{
					if (type == typeof(GameObject)) asset = BuildGameObject(root, name, null, pending);
					else if (typeof(Component).IsAssignableFrom(type))
					{
						var go = new GameObject(name);
						asset = go;
						if (type != typeof(Transform)) pending.Add((go.AddComponent(type), root, go));
					}
					else
					{
						asset = (Object)Activator.CreateInstance(type, true);
						asset.name = name;
						Serializer.SetDefaults(asset);
						pending.Add((asset, root, null));
					}
					_cache[key] = asset;
					foreach (var p in pending) Populate(p.target, p.json, p.prefab, 0);
				}
				finally { Engine.AssetMode--; }
				if (asset is ScriptableObject so) so.Created();
				return asset;
			}
		}

		static Type PeekType(string file)
		{
			try
			{
				using (var doc = JsonDocument.Parse(File.ReadAllText(file), JsonOptions))
					return doc.RootElement.TryGetProperty("$type", out var tn) ? FindType(tn.GetString()) : null;
			}
			catch (JsonException) { return null; }
		}

		/// <summary>A class by full or short name in any loaded assembly (the game's first).</summary>
		internal static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (_types.TryGetValue(name, out var found)) return found;
			var assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name == "Assembly-CSharp" ? 0 : a == typeof(Object).Assembly ? 1 : 2).ToArray();
			foreach (var a in assemblies) if ((found = a.GetType(name)) != null) return _types[name] = found;
			if (!name.Contains(".")) found = assemblies.Select(a => a.GetType("UnityEngine." + name)).FirstOrDefault(t => t != null);
			foreach (var a in assemblies)
			{
				if (found != null) break;
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				found = types.FirstOrDefault(t => t.Name == name || t.FullName.Replace('+', '.') == name);
			}
			return _types[name] = found;
		}

		static GameObject BuildGameObject(JsonElement e, string name, Transform parent, List<(object, JsonElement, GameObject)> pending)
		{
			var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : name);
			var prefab = parent == null ? go : parent.root.gameObject;
			if (parent != null) go.transform.SetParent(parent, false);
			foreach (var p in e.EnumerateObject())
				switch (p.Name)
				{
					case "layer": go.layer = p.Value.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(p.Value.GetString()) : p.Value.GetInt32(); break;
					case "active": go._activeSelf = p.Value.GetBoolean(); break;
					case "localPosition": go.transform.localPosition = (Vector3)Convert(p.Value, typeof(Vector3), null, 0); break;
					case "localEulerAngles": go.transform.localEulerAngles = (Vector3)Convert(p.Value, typeof(Vector3), null, 0); break;
					case "localScale": go.transform.localScale = (Vector3)Convert(p.Value, typeof(Vector3), null, 0); break;
					case "components":
						foreach (var c in p.Value.EnumerateArray())
						{
							var t = c.TryGetProperty("$type", out var tn) ? FindType(tn.GetString()) : null;
							if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("Resources: unknown component " + c); continue; }
							var comp = t == typeof(Transform) ? go.transform : IsRequired(go, t) && go.GetComponent(t) != null ? go.GetComponent(t) : go.AddComponent(t);
							pending.Add((comp, c, prefab));
						}
						break;
					case "children":
						foreach (var c in p.Value.EnumerateArray()) BuildGameObject(c, "GameObject", go.transform, pending);
						break;
				}
			return go;
		}

		/// <summary>True when a component of type t is already there because another one requires it.</summary>
		static bool IsRequired(GameObject go, Type t)
		{
			foreach (var c in go._components)
				foreach (RequireComponent r in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
					if (r.m_Type0 == t) return true;
			return false;
		}

		static void Populate(object target, JsonElement json, GameObject prefab, int depth)
		{
			var type = target.GetType();
			foreach (var p in json.EnumerateObject())
			{
				if (p.Name.StartsWith("$")) continue;
				var f = FindField(type, p.Name);
				if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, prefab, depth)); continue; }
				var prop = type.Namespace == "UnityEngine" ? type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
				if (prop != null && prop.CanWrite) prop.SetValue(target, Convert(p.Value, prop.PropertyType, prefab, depth));
				else Debug.LogWarning("Resources: " + type.Name + " has no serialized field " + p.Name);
			}
			(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		static FieldInfo FindField(Type type, string name)
		{
			return Serializer.Fields(type).FirstOrDefault(f => f.Name == name);
		}

		static object Convert(JsonElement v, Type t, GameObject prefab, int depth)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (typeof(Object).IsAssignableFrom(t))
			{
				var path = v.GetString();
				if (path.StartsWith("./") && prefab != null)
				{
					var tr = path == "./" ? prefab.transform : prefab.transform.Find(path.Substring(2));
					if (tr == null) return null;
					return t == typeof(GameObject) ? tr.gameObject : t == typeof(Transform) ? tr : (object)tr.gameObject.GetComponent(t);
				}
				return Load(path, t);
			}
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t == typeof(bool)) return v.GetBoolean();
			if (t == typeof(float) || t == typeof(double)) return System.Convert.ChangeType(v.GetDouble(), t);
			if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDecimal(), t);
			if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = v.EnumerateArray().Select(x => Convert(x, et, prefab, depth + 1)).ToArray();
				if (t.IsArray) { var a = Array.CreateInstance(et, items.Length); for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i); return a; }
				var list = (System.Collections.IList)Activator.CreateInstance(t);
				foreach (var x in items) list.Add(x);
				return list;
			}
			if (v.ValueKind == JsonValueKind.Array && t.IsValueType)
			{
				object s = Activator.CreateInstance(t);
				var fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
				int i = 0;
				foreach (var x in v.EnumerateArray()) if (i < fs.Length) { fs[i].SetValue(s, Convert(x, fs[i].FieldType, prefab, depth)); i++; }
				return s;
			}
			var actual = v.TryGetProperty("$type", out var tn) ? FindType(tn.GetString()) ?? t : t;
			object value = actual.IsValueType ? Activator.CreateInstance(actual) : Activator.CreateInstance(actual, true);
			if (!actual.IsValueType) Serializer.SetDefaults(value, depth + 1);
			Populate(value, v, prefab, depth + 1);
			return value;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		TextAsset() { _bytes = new byte[0]; }
		internal TextAsset(byte[] bytes) { _bytes = bytes; }

		public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
		public override string ToString() { return text; }
	}
}
