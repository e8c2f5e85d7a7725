using UnityEngine;

/// <summary>
/// Builds simple meshes in code.
/// </summary>
public static class MeshBuilder
{
	/// <summary>
	/// A flat quad on the XZ plane, centred on the origin, size.x wide (X) and size.y deep (Z), facing up: a node marker.
	/// </summary>
	public static Mesh BuildMarkerPlane(Vector2 size)
	{
		float x = size.x * 0.5f;
		float z = size.y * 0.5f;

		Mesh mesh = new Mesh();
		mesh.name = "MarkerPlane";
		mesh.vertices = new[] { new Vector3(-x, 0f, -z), new Vector3(-x, 0f, z), new Vector3(x, 0f, z), new Vector3(x, 0f, -z) };
		mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
		mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
		mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		mesh.RecalculateBounds();
		return mesh;
	}
}
