/*
 * Turns one group of unit grid tiles into a flat ribbon mesh along the group's border. Create runs
 * Init, which collects the four edges of each tile, drops edges shared by two tiles, and chains
 * the rest into a closed point loop. BuildMesh then rounds each corner with a cubic Bezier,
 * offsets the points by LineWidth and emits a two-rail triangle strip whose Vertices, Normals, Uv
 * and Triangles Outline merges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OutlineSection
{
	public class Point
	{
		public Vector3 Position;
		public Vector3 Direction;
		public bool IsConcave;
	}

	/// <summary>
	/// A directed edge flattened to y = 0, so edges of tiles at different heights can still match.
	/// </summary>
	public class Vector
	{
		public Vector3 Point0 { get; private set; }
		public Vector3 Point1 { get; private set; }

		public Vector( Vector3 p0, Vector3 p1 )
		{
			Point0 = new Vector3( p0.x, 0.0f, p0.z );
			Point1 = new Vector3( p1.x, 0.0f, p1.z );
		}

		/// <summary>
		/// Returns true when other is the same edge travelled the other way, which is how two
		/// adjacent tiles see their shared side.
		/// </summary>
		public bool IsOposite( Vector other )
		{
			return Point0 == other.Point1 && Point1 == other.Point0;
		}
	}

	public Vector3 HeightOffset { get; private set; }
	public int CornerSegments { get; private set; }
	public float LineWidth { get; private set; }
	public List<Vector3> Vertices { get; private set; }
	public List<Vector3> Normals { get; private set; }
	public List<Vector2> Uv { get; private set; }
	public List<int> Triangles { get; private set; }
	private List<Vector3> _line;
	private LevelInstance _level;
	public LevelInstance Level
	{
		get { return _level ?? ( _level = GameController.Current.Level ); }
	}

	public float TileSizeX
	{
		get { return Level.TileSize.x; }
	}

	/// <summary>
	/// Level.TileSize is a 2D value, and its y is used as the z size.
	/// </summary>
	public float TileSizeZ
	{
		get { return Level.TileSize.y; }
	}

	/// <summary>
	/// The constructor is private, so this is how a section is made, and it returns with its mesh
	/// data already built; nodes must not be empty, because Init reads lines[0].
	/// </summary>
	public static OutlineSection Create( List<NavNode> nodes, Vector3 heigtOffset, int cornerSegments, float lineWidth )
	{
		var section = new OutlineSection( heigtOffset, cornerSegments, lineWidth );
		section.Init( nodes );
		return section;
	}

	private OutlineSection( Vector3 heightOffset, int cornerSegments, float lineWidth )
	{
		HeightOffset = heightOffset;
		CornerSegments = cornerSegments;
		LineWidth = lineWidth;
	}

	public static Vector3 BezierQuadratic( Vector3 p0, Vector3 p1, Vector3 p2, float t )
	{
		return Mathf.Pow( 1 - t, 2 ) * p0 + 2 * ( 1 - t ) * t * p1 + Mathf.Pow( t, 2 ) * p2;
	}

	public static Vector3 BezierCubic( Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t )
	{
		return Mathf.Pow( 1 - t, 3 ) * p0 + 3 * Mathf.Pow( 1 - t, 2 ) * t * p1 + 3 * ( 1 - t ) * Mathf.Pow( t, 2 ) * p2 + Mathf.Pow( t, 3 ) * p3;
	}

	/// <summary>
	/// Solves the segments p0-p1 and p2-p3 in the x/z plane, each written as A·x + B·z = C, with
	/// Cramer's rule. It returns null if the determinant is zero within double.Epsilon or if the
	/// point lies outside either segment's bounding box. For example, (0,0)-(2,0) and (1,-1)-(1,1)
	/// give det 4 and the point (1, 0).
	/// </summary>
	public static Vector3? LineIntersection( Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3 )
	{
		double A1 = p1.z - p0.z;
		double B1 = p0.x - p1.x;
		double C1 = A1 * p0.x + B1 * p0.z;

		double A2 = p3.z - p2.z;
		double B2 = p2.x - p3.x;
		double C2 = A2 * p2.x + B2 * p2.z;


		double det = A1 * B2 - A2 * B1;
		if ( Math.Abs( det ) <= double.Epsilon ) // Lines are parallel
		{
			return null;
		}
		else
		{
			double x = ( B2 * C1 - B1 * C2 ) / det;
			double z = ( A1 * C2 - A2 * C1 ) / det;
			if (
				(
					Mathf.Min( p2.x, p3.x ) <= x && x <= Mathf.Max( p2.x, p3.x ) &&
					Mathf.Min( p2.z, p3.z ) <= z && z <= Mathf.Max( p2.z, p3.z )
				) &&
				(
					Mathf.Min( p0.x, p1.x ) <= x && x <= Mathf.Max( p0.x, p1.x ) &&
					Mathf.Min( p0.z, p1.z ) <= z && z <= Mathf.Max( p0.z, p1.z )
				)
			)
				return new Vector3( (float)x, 0.0f, (float)z );

			return null;
		}
	}

	private void Init( IEnumerable<NavNode> nodes )
	{
		var lines = new List<Vector>();

		foreach ( var node in nodes )
		{
			Vector3 center = node.transform.position;

			// Edges run -x,-z to -x,+z to +x,+z to +x,-z, so each tile is wound clockwise seen
			// from above, and a side shared by two neighbours appears once in each direction.
			lines.Add( new Vector( center + new Vector3( -0.5f, 0.0f, -0.5f ), center + new Vector3( -0.5f, 0.0f, 0.5f ) ) );
			lines.Add( new Vector( center + new Vector3( -0.5f, 0.0f, 0.5f ), center + new Vector3( 0.5f, 0.0f, 0.5f ) ) );
			lines.Add( new Vector( center + new Vector3( 0.5f, 0.0f, 0.5f ), center + new Vector3( 0.5f, 0.0f, -0.5f ) ) );
			lines.Add( new Vector( center + new Vector3( 0.5f, 0.0f, -0.5f ), center + new Vector3( -0.5f, 0.0f, -0.5f ) ) );
		}

		// Remove opposite lines
		for ( int n = 0; n < lines.Count; n++ )
		{
			Vector v0 = lines[ n ];
			for ( int s = n + 1; s < lines.Count; s++ )
			{
				Vector v1 = lines[ s ];
				if ( !v0.IsOposite( v1 ) )
					continue;

				// The later index is removed first so that n still points at v0; n-- then retries
				// the edge that now sits at n.
				lines.RemoveAt( s );
				lines.RemoveAt( n );
				n--;
				break;
			}
		}

		// After sorting, an edge starting at the smallest x (then z) comes first, and the loop
		// starts there.
		lines = lines.OrderBy( v => v.Point0.x ).ThenBy( v => v.Point0.z ).ToList();

		_line = new List<Vector3>();
		Vector v = lines[ 0 ];
		_line.Add( v.Point0 ); // Start
		_line.Add( v.Point1 ); // End

		// Build polygon from quads
		for ( int n = 1; n < lines.Count; n++ )
		{
			// Check if this line continues from the current end
			if ( v.Point1 != lines[ n ].Point0 )
				continue; // No, check next

			v = lines[ n ];
			lines.RemoveAt( n );
			// After a match the scan restarts at index 1, and it stops once the chain is back at
			// the start point, which ends up in _line twice. Edges not reachable from the first
			// one, such as those around an inner hole, are never added.
			n = 0;
			_line.Add( v.Point1 );
		}

		BuildMesh();
	}

	private bool IsConcave( Vector3 dir0, Vector3 dir1 )
	{
		// Compares headings measured with Atan2(x, z) and returns true when the turn from dir0 to
		// dir1, taken modulo 2π, lies in [0, π). For example, +z to +x goes from 0 to π/2, giving
		// π/2 - π < 0, which is true; for a single tile's loop, every corner gives true.
		var angle = ( Mathf.Atan2( dir1.x, dir1.z ) - Mathf.Atan2( dir0.x, dir0.z ) + Mathf.PI * 2 ) % ( Mathf.PI * 2 ) - Mathf.PI;
		return angle < 0;
	}

	private void BuildMesh()
	{
		// _line already ends on its start point, so adding the second point again lets the loop
		// below treat the start as a corner too.
		_line.Add( _line[ 1 ] );

		var vertices = new List<Vector3>();
		var intersections = new List<Vector3?>();

		Vector3 dir0 = ( _line[ 1 ] - _line[ 0 ] ).normalized;
		Vector3 last = Vector3.Cross( dir0, Vector3.up );
		// With CornerSegments 8, each corner gets 4 points, at t = 0, 1/3, 2/3 and 1.
		int segment = CornerSegments / 2;
		for ( int n = 1; n < _line.Count - 1; n++ )
		{

			Vector3 dir1 = ( _line[ n + 1 ] - _line[ n ] ).normalized;

			// Straight joins add no points, so a straight run becomes a single quad between two
			// corners.
			if ( dir1 == dir0 )
				continue;

			Vector3 n0 = _line[ n ];
			// The curve runs from 0.25 before the corner to 0.25 after it, and both control points
			// lie on the edges, nearer the corner.
			Vector3 n1 = n0 - dir0 * 0.25f;
			Vector3 n2 = n0 - dir0 * 0.44772f * 0.25f;
			Vector3 n3 = n0 + dir1 * 0.44772f * 0.25f;
			Vector3 n4 = n0 + dir1 * 0.25f;

			Vector3 normal = Vector3.Cross( dir1, Vector3.up );

			bool hasConcave = IsConcave( dir0, dir1 );

			Vector3? test1 = null;
			// For corners that turn the other way, both edges are shifted by LineWidth to their
			// offset side and stretched 10 units back and 1 unit forward so that they cross. That
			// crossing becomes the offset point for all of this corner's curve points.
			if ( !hasConcave )
			{
				var p0 = _line[ n - 1 ] + last * LineWidth - dir0 * 10;
				var p1 = p0 + dir0 * ( Vector3.Distance( _line[ n - 1 ], _line[ n ] ) + 11 );

				var p2 = _line[ n ] + normal * LineWidth - dir1 * 10;
				var p3 = p2 + dir1 * ( Vector3.Distance( _line[ n ], _line[ n + 1 ] ) + 11 );

				test1 = LineIntersection( p0, p1, p2, p3 );
			}

			// Create corner
			for ( int s = 0; s < segment; s++ )
			{
				float t1 = s / (float)( segment - 1 );
				vertices.Add( BezierCubic( n1, n2, n3, n4, t1 ) );

				intersections.Add( test1 );
			}

			dir0 = dir1;
			last = normal;
		}

		// Prepending the last curve point makes the strip start with the edge from the final
		// corner back to the first.
		vertices.Insert( 0, vertices[ vertices.Count - 1 ] );
		intersections.Insert( 0, intersections[ intersections.Count - 1 ] );

		Vertices = new List<Vector3>();
		Normals = new List<Vector3>();
		Uv = new List<Vector2>();
		Triangles = new List<int>();

		float lu = 0.0f;
		float ru = 0.0f;
		for ( int i = 0; i < vertices.Count; i++ )
		{
			// The last point has no successor, so it uses the backward direction.
			Vector3 dir = i < vertices.Count - 1 ? ( vertices[ i + 1 ] - vertices[ i ] ).normalized : ( vertices[ i ] - vertices[ i - 1 ] ).normalized;
			Vector3 normal = Vector3.Cross( dir, Vector3.up );

			var test = intersections[ i ];
			// The offset rail lies along Cross(dir, up), which for the clockwise loops from Init
			// points away from the tiles; the other rail is the curve itself.
			Vector3 innerPoint = !test.HasValue ? vertices[ i ] + normal * LineWidth : test.Value;
			Vector3 outterPoint = vertices[ i ];

			if ( i > 0 )
			{
				// Each rail's u grows by its own travelled length, so texture coordinates follow
				// world distance, while v is 1 on the offset rail and 0 on the curve.
				lu += Vector3.Distance( Vertices[ Vertices.Count - 2 ], innerPoint );
				ru += Vector3.Distance( Vertices[ Vertices.Count - 1 ], outterPoint );
			}

			int lastVertex = Vertices.Count;
			Vertices.Add( innerPoint );
			Vertices.Add( outterPoint );

			Normals.Add( Vector3.up );
			Normals.Add( Vector3.up );

			Uv.Add( new Vector2( lu, 1.0f ) );
			Uv.Add( new Vector2( ru, 0.0f ) );

			// Two triangles join this pair to the next pair; the final pair's indices point at the
			// copies added after the loop.
			Triangles.AddRange( new int[] { lastVertex + 1, lastVertex, lastVertex + 2, lastVertex + 2, lastVertex + 3, lastVertex + 1 } );
		}

		lu += Vector3.Distance( Vertices[ Vertices.Count - 2 ], Vertices[ 0 ] );
		ru += Vector3.Distance( Vertices[ Vertices.Count - 1 ], Vertices[ 1 ] );
		// Repeating the first pair closes the strip.
		Vertices.Add( Vertices[ 0 ] );
		Vertices.Add( Vertices[ 1 ] );
		Normals.Add( Vector3.up );
		Normals.Add( Vector3.up );

		Uv.Add( new Vector2( lu, 1.0f ) );
		Uv.Add( new Vector2( ru, 0.0f ) );
	}
}
