// Stand-in for Unity's rendering types (Unity engine): renderers, materials, shaders, meshes, textures, cameras; they keep what is set and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _shared = new Material[0];
		bool _instanced;

		public bool enabled { get; set; } = true;
		public bool useLightProbes { get; set; }
		/// <summary>World bounds of the mesh of this object's MeshFilter (empty at the position without one).</summary>
		public Bounds bounds
		{
			get
			{
				// Reads every vertex and ignores mesh.bounds, unlike Unity, whose renderer bounds
				// follow the mesh's bounds, so a mesh.bounds set by hand changes nothing here.
				var b = new Bounds(transform.position, Vector3.zero);
				var mesh = GetComponent<MeshFilter>()?.sharedMesh ?? (this as SkinnedMeshRenderer)?.sharedMesh;
				if (mesh != null && mesh.vertices.Length > 0)
				{
					b = new Bounds(transform.TransformPoint(mesh.vertices[0]), Vector3.zero);
					foreach (var v in mesh.vertices) b.Encapsulate(transform.TransformPoint(v));
				}
				return b;
			}
		}
		public Material sharedMaterial { get { return _shared.Length > 0 ? _shared[0] : null; } set { _shared = new[] { value }; } }
		public Material[] sharedMaterials { get { return (Material[])_shared.Clone(); } set { _shared = (Material[])value.Clone(); } }
		/// <summary>As Unity: the first read gives this renderer its own copies of the shared materials.</summary>
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; _instanced = true; }
		}
		public Material[] materials { get { Instance(); return sharedMaterials; } set { sharedMaterials = value; _instanced = true; } }
		void Instance()
		{
			if (_instanced) return;
			_instanced = true;
			_shared = _shared.Length == 0 ? new[] { new Material((Shader)null) } : (Material[])_shared.Clone();
			for (int i = 0; i < _shared.Length; i++)
				if (_shared[i] != null) _shared[i] = new Material(_shared[i]) { name = _shared[i].name + " (Instance)" };
		}
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

		Shader() { }
		/// <summary>Every shader name is known here; the same name gives the same shader.</summary>
		public static Shader Find(string name)
		{
			// Unity gives null for a shader name it does not know; here any name makes a new
			// shader.
			if (!_shaders.TryGetValue(name, out var s)) _shaders[name] = s = new Shader { name = name };
			return s;
		}
		public static void WarmupAllShaders() { }
		public static int PropertyToID(string name)
		{
			if (!_ids.TryGetValue(name, out var id)) _ids[name] = id = _ids.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<int, object> _props = new Dictionary<int, object>();

		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; }

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T>(int id, T fallback) { return _props.TryGetValue(id, out var v) && v is T t ? t : fallback; }
		static int Id(string name) { return Shader.PropertyToID(name); }

		/// <summary>A property counts as present once it has been set (no shader source to read).</summary>
		public bool HasProperty(string name) { return _props.ContainsKey(Id(name)); }
		public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m._props) _props[kv.Key] = kv.Value; }
		public Color GetColor(string name) { return Get(Id(name), Color.white); }
		public void SetColor(string name, Color value) { _props[Id(name)] = value; }
		public float GetFloat(string name) { return Get(Id(name), 0f); }
		public void SetFloat(string name, float value) { _props[Id(name)] = value; }
		public Vector4 GetVector(int id) { return Get(id, new Vector4()); }
		public void SetMatrix(int id, Matrix4x4 value) { _props[id] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(Id(name), null); }
		public void SetTexture(string name, Texture value) { _props[Id(name)] = value; }
		public void SetTextureOffset(string name, Vector2 value) { _props[Id(name + "_ST.offset")] = value; }
		public Vector2 GetTextureScale(string name) { return Get(Id(name + "_ST.scale"), new Vector2(1f, 1f)); }
		public void SetTextureScale(string name, Vector2 value) { _props[Id(name + "_ST.scale")] = value; }
	}

	public class Mesh : Object
	{
		public Mesh() { }
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		/// <summary>
		/// Assigning triangles leaves bounds as they were, unlike Unity, which recalculates the
		/// bounds on that assignment.
		/// </summary>
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount { get { return vertices.Length; } }
		public Bounds bounds { get; set; }
		public void MarkDynamic() { }
		public void RecalculateBounds()
		{
			var b = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Texture : Object
	{
		internal Texture() { }
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture
	{
		RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public int depth { get; set; }
		public bool generateMips { get; set; }
	}

	public class Sprite : Object
	{
		Sprite() { }
		public Texture2D texture { get; private set; }
		public static Sprite Create(Texture2D texture) { return new Sprite { texture = texture, name = texture?.name ?? "" }; }
	}

	public class Camera : Behaviour
	{
		static Camera _main;

		/// <summary>The first enabled camera of the live scene.</summary>
		public static Camera main
		{
			get
			{
				if (_main != null && _main.isActiveAndEnabled) return _main;
				// Tags are not checked, unlike Unity, whose main camera is the first enabled one
				// tagged MainCamera.
				foreach (Camera c in FindObjectsOfType(typeof(Camera))) if (c.enabled) return _main = c;
				return null;
			}
		}
		public float fieldOfView { get; set; } = 60f;
		/// <summary>
		/// The screen ratio is read once when the camera is made, while Unity follows the screen or
		/// target texture until aspect is set.
		/// </summary>
		public float aspect { get; set; } = Screen.width / (float)Screen.height;
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		/// <summary>Nothing is drawn.</summary>
		public void Render() { }

		/// <summary>Viewport (0..1, 0..1, distance) to world through this camera's perspective projection.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			// Always a perspective projection from fieldOfView, with no orthographic mode, unlike
			// Unity, which uses orthographicSize for an orthographic camera.
			float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
			var local = new Vector3((v.x * 2f - 1f) * h * aspect, (v.y * 2f - 1f) * h, v.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
			if (Math.Abs(h) < 1e-6f) h = 1e-6f;
			return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
		}
		Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Ray ViewportPointToRay(Vector3 v)
		{
			var far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f));
			return new Ray(transform.position, far - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
	}

	public class Projector : Behaviour
	{
		public Material material { get; set; }
		public float orthographicSize { get; set; } = 10f;
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	/// <summary>Editor gizmos: nothing is drawn; the colour is kept.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
