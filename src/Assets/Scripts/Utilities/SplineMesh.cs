/*
 * Builds a flat ribbon mesh of width LineWidth that follows Nodes, with each pair of nodes joined
 * either by a straight segment or by a curve sampled HermiteDetail times. Each sample point gives
 * two vertices, pushed half the width to either side along a direction perpendicular to both the
 * path and world up. Vertices alternate between the edge with v = 1 at even indices and the edge
 * with v = 0 at odd indices. Along each edge, u is the distance travelled so far divided by
 * LineWidth. Editing the nodes does not change the mesh until BuildMesh is called, which reuses or
 * creates the shared mesh.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class producing a mesh from an ordered list of points
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SplineMesh : MonoBehaviour
{
	public enum SplineMode
	{
		Linear,
		Hermite
	}

	public bool NormalizeUV;
	public float LineWidth = 0.125f;
	/// <summary>
	/// Number of samples per node pair in Hermite mode; the property setter keeps it at 2 or more.
	/// </summary>
	[SerializeField] private int _hermitDetail = 8;
	/// <summary>
	/// Passed to HermiteSpline; the property setter keeps it between 0.125 and 2.
	/// </summary>
	[SerializeField] private float _hermiteSmoothness = 1.0f;
	[SerializeField] private List<Vector3> _nodes;
	[SerializeField] private SplineMode _mode;
	private MeshFilter _meshFilter;
	private MeshRenderer _meshRenderer;

	public List<Vector3> Nodes
	{
		// Created lazily, so Nodes never returns null, even on a component whose list was never
		// serialized.
		get { return _nodes ?? (_nodes = new List<Vector3>()); }
	}

	public int HermiteDetail
	{
		get { return _hermitDetail; }
		set { _hermitDetail = Mathf.Max(2, value); }
	}

	public float HermiteSmoothness
	{
		get { return _hermiteSmoothness; }
		set { _hermiteSmoothness = Mathf.Clamp(value, 0.125f, 2f); }
	}

	public MeshFilter MeshFilter
	{
		get
		{
			if(_meshFilter == null)
			{
				_meshFilter = GetComponent<MeshFilter>();
			}
			return _meshFilter;
		}
	}

	public MeshRenderer MeshRenderer
	{
		get
		{
			if(_meshRenderer == null)
			{
				_meshRenderer = GetComponent<MeshRenderer>();
			}
			return _meshRenderer;
		}
	}

	public Mesh SharedMesh
	{
		get { return MeshFilter.sharedMesh; }
		set { MeshFilter.sharedMesh = value; }
	}

	public SplineMode Mode
	{
		get { return _mode; }
		set { _mode = value; }
	}

	/// <summary>
	/// Add a node to the tail of spline
	/// </summary>
	public void AddNode(Vector3 node)
	{
		Nodes.Add(node);
	}

	/// <summary>
	/// Append an array of nodes to the spline
	/// </summary>
	public void AddNodes(List<Vector3> nodes)
	{
		Nodes.AddRange(nodes);
	}

	/// <summary>
	/// Replace the current node list by the specified one
	/// </summary>
	public void SetNodes(List<Vector3> nodes)
	{
		// The list is kept by reference, so later changes the caller makes to it show up in the
		// next BuildMesh.
		_nodes = nodes;
	}

	/// <summary>
	/// Remove a node at the specified index
	/// </summary>
	public void RemoveNode(int index)
	{
		// Out-of-range indices are ignored rather than throwing.
		if(index < 0 || index >= Nodes.Count)
			return;
		Nodes.RemoveAt(index);
	}

	/// <summary>
	/// Clear the node buffer
	/// </summary>
	public void Clear()
	{
		Nodes.Clear();
	}

	/// <summary>
	/// Rebuild the mesh
	/// </summary>
	public void BuildMesh()
	{
		var mesh = SharedMesh;
		if(mesh == null)
		{
			mesh = new Mesh();
			// Marked dynamic because the mesh is rebuilt whenever the nodes change.
			mesh.MarkDynamic();

			SharedMesh = mesh;
		}
		else
		{
			// Triangles are cleared first and assigned last, so the index list never points past
			// the current vertex array while the arrays are swapped.
			mesh.triangles = null;
			mesh.vertices = null;
			mesh.normals = null;
			mesh.uv = null;
		}

		// With fewer than two nodes there is no segment, so the renderer is hidden and the cleared
		// mesh stays empty.
		MeshRenderer.enabled = Nodes.Count >= 2;
		if(!MeshRenderer.enabled)
			return;

		Vector3[] vertices;
		Vector3[] normals;
		Vector4[] tangents;
		Vector2[] uv;
		int[] triangles;

		switch(Mode)
		{
			case SplineMode.Hermite:
				GetHermiteMesh(out vertices, out normals, out tangents, out uv, out triangles);
				break;
			default:
				GetLinearMesh(out vertices, out normals, out tangents, out uv, out triangles);
				break;
		}

		// The last two UVs hold the total u of each edge, so dividing by them maps every edge to
		// the range 0 to 1. Each edge is divided by its own total because the inner and outer
		// edges of a bend differ in length.
		if(NormalizeUV)
		{
			var maxU0 = uv[uv.Length - 2].x;
			var maxU1 = uv[uv.Length - 1].x;
			for(var i = 0; i < uv.Length; i += 2)
			{
				uv[i].x /= maxU0;
				uv[i + 1].x /= maxU1;
			}
		}

		SharedMesh.vertices = vertices;
		SharedMesh.normals = normals;
		SharedMesh.tangents = tangents;
		SharedMesh.uv = uv;
		SharedMesh.triangles = triangles;
	}

	/// <summary>
	/// Procedurally produce a mesh from the array of nodes, using linear interpolation
	/// </summary>
	private void GetLinearMesh(out Vector3[] vertices, out Vector3[] normals, out Vector4[] tangents, out Vector2[] uv, out int[] triangles)
	{
		// Every segment has its own four vertices, with none shared at the nodes: 3 nodes give 2
		// segments, 8 vertices and 12 triangle indices.
		var vertexCount = (Nodes.Count - 1) * 4;
		vertices = new Vector3[vertexCount];
		normals = new Vector3[vertexCount];
		uv = new Vector2[vertexCount];
		tangents = new Vector4[vertexCount];
		triangles = new int[(Nodes.Count - 1) * 6];

		int i = 0;
		float u0 = 0.0f, u1 = 0.0f;
		for(int l = 0; l < Nodes.Count - 1; l++)
		{
			Vector3 p0 = Nodes[l];
			Vector3 p1 = Nodes[l + 1];
			Vector3 tangent = (p1 - p0).normalized;

			// The side vector lies in the horizontal plane, perpendicular to the segment; the
			// normal is then perpendicular to both the side vector and the segment.
			Vector3 n0 = Vector3.Cross(tangent, Vector3.up);
			Vector3 normal = Vector3.Cross(n0, tangent);
			// The w of -1 sets the bitangent sign that shaders use for normal mapping.
			Vector4 tangent4 = new Vector4(tangent.x, tangent.y, tangent.z, -1f);

			Vector3 u = p0 + (n0 * LineWidth * 0.5f);
			Vector3 d = p0 - (n0 * LineWidth * 0.5f);
			Vector3 u2 = p1 + (n0 * LineWidth * 0.5f);
			Vector3 d2 = p1 - (n0 * LineWidth * 0.5f);

			vertices[i] = u;
			normals[i] = normal;
			tangents[i] = tangent4;
			uv[i++] = new Vector2(u0 / LineWidth, 1.0f);

			vertices[i] = d;
			normals[i] = normal;
			tangents[i] = tangent4;
			uv[i++] = new Vector2(u1 / LineWidth, 0.0f);

			// u grows by each edge's own length, so a segment 0.5 long with LineWidth 0.125 moves
			// u by 4 and the texture repeats four times.
			u0 += Vector3.Distance(u, u2);
			u1 += Vector3.Distance(d, d2);

			vertices[i] = u2;
			normals[i] = normal;
			tangents[i] = tangent4;
			uv[i++] = new Vector2(u0 / LineWidth, 1.0f);

			vertices[i] = d2;
			normals[i] = normal;
			tangents[i] = tangent4;
			uv[i++] = new Vector2(u1 / LineWidth, 0.0f);
		}

		i = 0;
		for(var l = 0; l < Nodes.Count - 1; l++)
		{
			var l4 = l * 4;
			// Two triangles per segment cover the quad between the top pair (l4, l4+2) and the
			// bottom pair (l4+1, l4+3).
			triangles[i++] = l4 + 1;
			triangles[i++] = l4;
			triangles[i++] = l4 + 2;

			triangles[i++] = l4 + 2;
			triangles[i++] = l4 + 3;
			triangles[i++] = l4 + 1;
		}
	}

	/// <summary>
	/// Procedurally produce a mesh from the array of nodes, using hermite interpolation
	/// </summary>
	private void GetHermiteMesh(out Vector3[] vertices, out Vector3[] normals, out Vector4[] tangents, out Vector2[] uv, out int[] triangles)
	{
		var spline = new HermiteSpline(Nodes.ToArray(), HermiteSmoothness);
		// Two vertices for each sample start, plus a final pair at the end of the path: 3 nodes
		// with detail 8 give 2 * 8 * 2 + 2 = 34 vertices.
		var vertexCount = (Nodes.Count - 1) * HermiteDetail * 2 + 2;
		vertices = new Vector3[vertexCount];
		normals = new Vector3[vertexCount];
		uv = new Vector2[vertexCount];
		tangents = new Vector4[vertexCount];

		var detail = Mathf.Max(2, HermiteDetail);
		int i = 0, k;
		float u0 = 0.0f, u1 = 0.0f;
		for(var l = 0; l < spline.Points.Length - 1; l++)
		{
			var P1 = spline.Points[l];
			var P2 = spline.Points[l + 1];
			var T1 = spline.Tangents[l];
			var T2 = spline.Tangents[l + 1];

			for(var step = 0; step < detail; step++)
			{
				// Each step samples the curve between t0 and t1; the direction between the two
				// samples orients the side offset at p0.
				var t0 = (float)step / detail;
				var t1 = (step + 1.0f) / detail;
				var p0 = HermiteSpline.Evaluate(P1, T1, P2, T2, t0);
				var p1 = HermiteSpline.Evaluate(P1, T1, P2, T2, t1);
				var tangent = (p1 - p0).normalized;

				var n0 = Vector3.Cross(tangent, Vector3.up);
				var normal = Vector3.Cross(n0, tangent);
				Vector4 tangent4 = new Vector4(tangent.x, tangent.y, tangent.z, -1.0f);

				vertices[i] = p0 + (n0 * LineWidth * 0.5f);
				normals[i] = normal;
				tangents[i] = tangent4;
				// u accumulates the distance between this vertex and the previous vertex on the
				// same edge, which sits two slots back, so the first pair starts at 0.
				if(i >= 2)
					u0 += Vector3.Distance(vertices[i - 2], vertices[i]);
				uv[i++] = new Vector2(u0 / LineWidth, 1.0f);
				vertices[i] = p0 - (n0 * LineWidth * 0.5f);
				normals[i] = normal;
				tangents[i] = tangent4;
				if(i >= 3)
					u1 += Vector3.Distance(vertices[i - 2], vertices[i]);
				uv[i++] = new Vector2(u1 / LineWidth, 0.0f);

				// Reached only on the last step of the last pair of points, where the end sample
				// p1 is added to close the ribbon.
				if(i == vertexCount - 2)
				{
					vertices[i] = p1 + (n0 * LineWidth * 0.5f);
					normals[i] = normal;
					tangents[i] = tangent4;
					u0 += Vector3.Distance(vertices[i - 2], vertices[i]);
					uv[i++] = new Vector2(u0 / LineWidth, 1.0f);

					vertices[i] = p1 - (n0 * LineWidth * 0.5f);
					normals[i] = normal;
					tangents[i] = tangent4;
					u1 += Vector3.Distance(vertices[i - 2], vertices[i]);
					uv[i++] = new Vector2(u1 / LineWidth, 0.0f);
				}
			}
		}

		var vertexIndexCount = (Nodes.Count - 1) * (HermiteDetail * 6) + 6;
		triangles = new int[vertexIndexCount];

		i = 0;
		// Each step of 2 joins the current vertex pair (k, k+1) with the next pair (k+2, k+3) into
		// one quad of two triangles.
		for(k = 0; k < vertexCount - 2; k += 2)
		{
			triangles[i++] = k + 1;
			triangles[i++] = k;
			triangles[i++] = k + 2;

			triangles[i++] = k + 2;
			triangles[i++] = k + 3;
			triangles[i++] = k + 1;
		}
	}
}
