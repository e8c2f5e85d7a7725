// Stand-in for Unity physics (Unity engine): colliders, rays against them, trigger enter/exit messages, layers and masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		/// <summary>
		/// Always the collider's own transform here, unlike Unity, where this gives the transform
		/// of the attached Rigidbody when the collider has one.
		/// </summary>
		public Transform transform { get { return collider?.transform; } }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.Raycast(ray, out var h, maxDistance) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
			}
			return found;
		}
		static Dictionary<(int, int), (Collider a, Collider b)> _touching = new Dictionary<(int, int), (Collider, Collider)>();

		/// <summary>Once a frame (before Update): OnTriggerEnter/OnTriggerExit(Collider other) to the objects of trigger colliders and of
		/// the colliders whose world bounds start or stop overlapping them, when one of the two has a Rigidbody (not the same one).
		/// As in Unity, a destroyed or disabled collider gets no exit.</summary>
		internal static void UpdateTriggers()
		{
			// No OnTriggerStay is ever sent, unlike Unity, which sends it each physics step while
			// a pair keeps overlapping.
			var now = new Dictionary<(int, int), (Collider, Collider)>();
			var all = new List<(Collider c, Bounds b, Rigidbody rb)>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
				if (c.enabled) all.Add((c, c.bounds, BodyOf(c)));
			var withBody = all.FindAll(e => e.rb != null); // a pair needs a rigidbody: a trigger without one looks at these only
			foreach (var t in all)
			{
				if (!t.c.isTrigger) continue;
				foreach (var o in t.rb == null ? withBody : all)
				{
					if (ReferenceEquals(o.c, t.c) || o.c.isTrigger && o.c.GetInstanceID() < t.c.GetInstanceID()) continue;
					if (t.rb == null && o.rb == null || ReferenceEquals(t.rb, o.rb) || !t.b.Intersects(o.b)) continue;
					int i = t.c.GetInstanceID(), j = o.c.GetInstanceID();
					now[(Math.Min(i, j), Math.Max(i, j))] = (t.c, o.c);
				}
			}
			var before = _touching;
			_touching = now;
			foreach (var kv in now) if (!before.ContainsKey(kv.Key)) Send("OnTriggerEnter", kv.Value.Item1, kv.Value.Item2);
			foreach (var kv in before)
				if (!now.ContainsKey(kv.Key) && Live(kv.Value.a) && Live(kv.Value.b)) Send("OnTriggerExit", kv.Value.a, kv.Value.b);
		}

		/// <summary>GetComponentInParent&lt;Rigidbody&gt;() of a collider active in the hierarchy (so its parents are active too).</summary>
		static Rigidbody BodyOf(Collider c)
		{
			for (var t = c.transform; t != null; t = t._parent)
				foreach (var x in t._go._components) if (x is Rigidbody rb && !rb._destroyed) return rb;
			return null;
		}

		static bool Live(Collider c) { return c && c.enabled && c.gameObject.activeInHierarchy; }

		static void Send(string message, Collider a, Collider b)
		{
			foreach (var (to, other) in new[] { (a, b), (b, a) })
				if (to) foreach (var c in to.gameObject._components.ToArray()) if (c is MonoBehaviour && !c._destroyed) Engine.CallMessage(c, message, other, true);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(start, end - start), out hitInfo, Vector3.Distance(start, end), layerMask);
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		Bounds _bounds;
		Vector3 _boundsCenter, _boundsSize;
		long _boundsAt = -1;

		/// <summary>World-space bounds of the collider (kept until its box or a transform up its chain changes).</summary>
		public Bounds bounds
		{
			get
			{
				LocalBox(out var c, out var s);
				var tr = transform;
				if (_boundsAt >= 0 && !_destroyed && c.Equals(_boundsCenter) && s.Equals(_boundsSize) && tr.WorldStamp <= _boundsAt) return _bounds;
				var b = new Bounds(tr.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(tr.TransformPoint(c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				_bounds = b; _boundsCenter = c; _boundsSize = s; _boundsAt = Transform._changes;
				return b;
			}
		}

		internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.zero; }

		/// <summary>The nearest hit of the ray on this collider within maxDistance (any layer).</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			if (_destroyed || !enabled || _go == null || !_go.activeInHierarchy) return false;
			var t = transform;
			var lo = t.InverseTransformPoint(ray.origin);
			var ld = t.InverseTransformVector(ray.direction);
			float scale = ld.magnitude;
			if (scale < 1e-12f) return false;
			if (!HitLocal(new Ray(lo, ld), out float d, out Vector3 n)) return false;
			float world = d / scale;
			if (world > maxDistance) return false;
			hitInfo = new RaycastHit
			{
				point = ray.GetPoint(world), distance = world, collider = this,
				normal = t.TransformDirection(Vector3.Scale(n, new Vector3(Inv(t.lossyScale.x), Inv(t.lossyScale.y), Inv(t.lossyScale.z)))).normalized
			};
			return true;
		}
		static float Inv(float f) { return f == 0 ? 0 : 1 / f; }

		/// <summary>Hit in local space: distance along the (normalized) local ray and the local normal.</summary>
		internal virtual bool HitLocal(Ray ray, out float distance, out Vector3 normal)
		{
			LocalBox(out var c, out var s);
			normal = Vector3.zero;
			if (!new Bounds(c, s).IntersectRay(ray, out distance)) return false;
			var p = ray.GetPoint(distance) - c;
			float best = -1;
			for (int i = 0; i < 3; i++)
			{
				float e = s[i] * 0.5f, f = e > 0 ? Math.Abs(p[i]) / e : 0;
				if (f > best) { best = f; normal = Vector3.zero; normal[i] = Math.Sign(p[i]); }
			}
			return true;
		}

		internal static bool SphereHit(Ray ray, Vector3 center, float radius, out float distance)
		{
			var oc = ray.origin - center;
			float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - radius * radius;
			distance = 0;
			// A ray that starts inside or on the sphere counts as a hit at distance 0, unlike
			// Unity physics raycasts, which do not detect a collider the ray starts inside.
			if (c <= 0) return true;
			float disc = b * b - c;
			if (b > 0 || disc < 0) return false;
			distance = -b - (float)Math.Sqrt(disc);
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * radius * 2; }
		/// <summary>
		/// The ray is taken into the object's local space, so a non-uniform scale turns the sphere
		/// into an ellipsoid, unlike Unity, where a sphere collider stays round and takes the
		/// largest axis of its scale.
		/// </summary>
		internal override bool HitLocal(Ray ray, out float distance, out Vector3 normal)
		{
			bool hit = SphereHit(ray, center, radius, out distance);
			normal = (ray.GetPoint(distance) - center).normalized;
			return hit;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>0 = X, 1 = Y, 2 = Z axis.</summary>
		public int direction { get; set; } = 1;

		internal override void LocalBox(out Vector3 c, out Vector3 s)
		{
			c = center; s = Vector3.one * radius * 2; s[direction] = Math.Max(height, radius * 2);
		}
		internal override bool HitLocal(Ray ray, out float distance, out Vector3 normal)
		{
			var axis = Vector3.zero; axis[direction] = 1;
			float half = Math.Max(height * 0.5f - radius, 0f);
			Vector3 a = center - axis * half, b = center + axis * half;
			distance = float.PositiveInfinity; normal = Vector3.zero;
			// the cylinder part: solve in the plane perpendicular to the axis
			var oc = ray.origin - a;
			var dp = ray.direction - axis * Vector3.Dot(ray.direction, axis);
			var op = oc - axis * Vector3.Dot(oc, axis);
			float qa = dp.sqrMagnitude, qb = 2 * Vector3.Dot(dp, op), qc = op.sqrMagnitude - radius * radius;
			if (qa > 1e-12f)
			{
				float disc = qb * qb - 4 * qa * qc;
				if (disc >= 0)
				{
					float t = (-qb - (float)Math.Sqrt(disc)) / (2 * qa);
					// As with spheres, a ray starting inside the capsule hits at distance 0, where
					// Unity would not report this collider.
					if (qc <= 0) t = 0;
					float along = Vector3.Dot(ray.GetPoint(t) - a, axis);
					if (t >= 0 && along >= 0 && along <= 2 * half) distance = t;
				}
			}
			foreach (var end in new[] { a, b })
				if (SphereHit(ray, end, radius, out float d) && d < distance) distance = d;
			if (float.IsPositiveInfinity(distance)) return false;
			var p = ray.GetPoint(distance);
			float s = Mathf.Clamp(Vector3.Dot(p - a, axis), 0, 2 * half);
			normal = (p - (a + axis * s)).normalized;
			return true;
		}
	}

	/// <summary>
	/// Only holds its flags: nothing here moves the object, unlike Unity, where a non-kinematic
	/// body with useGravity falls under simulation.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
	}

	[Serializable]
	public struct LayerMask
	{
		/// <summary>The stand-in's layer-name table (Unity's project settings); the host may set more names.</summary>
		public static readonly string[] Names = new string[32];

		static LayerMask()
		{
			Names[0] = "Default"; Names[1] = "TransparentFX"; Names[2] = "Ignore Raycast"; Names[4] = "Water"; Names[5] = "UI";
			Names[8] = "NavNode"; Names[9] = "Creatures"; Names[10] = "FogOfWar"; Names[11] = "Outline"; Names[12] = "AutoTransparency";
		}

		public int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { m_Mask = mask }; }

		/// <summary>The layer's index, or -1 for an unknown name.</summary>
		public static int NameToLayer(string layerName) { return Array.IndexOf(Names, layerName); }
	}
}
