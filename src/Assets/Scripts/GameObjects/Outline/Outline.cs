/*
 * Shows a set of navigation grid nodes as an outline in one of four modes and reports each change
 * through OutlineChanged. In Movement mode, Show only computes an x/z bounding box and a vertex
 * count. In the other modes it groups the nodes, has OutlineSection build a ribbon for each group,
 * and merges the sections into one dynamic mesh on the MeshFilter. Listeners such as
 * OutlineProjector read VertexCount and Bounds after the event, and Hide(true) zeroes VertexCount
 * so the outline drops out of their fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent( typeof( MeshRenderer ) )]
[RequireComponent( typeof( MeshFilter ) )]
public class Outline : MonoBehaviour
{
	public enum OutlineMode
	{
		Movement,
		Action,
		Enemy,
		Range
	}

	public OutlineMode Mode;
	public Vector3 HeightOffset = new Vector3( 0.0f, 0.05f, 0.0f );
	public int CornerSegments = 8;
	public float LineWidth = 0.125f;

	public int VertexCount
	{
		get { return _vertexCount; }
	}

	/// <summary>
	/// Movement mode builds no mesh, so it returns the box computed in Show; the other modes use
	/// the renderer's bounds of the built mesh.
	/// </summary>
	public Bounds Bounds
	{
		get
		{
			switch ( Mode )
			{
				case OutlineMode.Movement:
					return _bounds;
				default:
					return renderer.bounds;
			}
		}
	}

	public MeshFilter MeshFilter
	{
		get { return _meshFilter ?? ( _meshFilter = GetComponent<MeshFilter>() ); }
	}

	public Mesh SharedMesh
	{
		get { return MeshFilter.sharedMesh; }
		set { MeshFilter.sharedMesh = value; }
	}

	public event Action<Outline> OutlineChanged;

	private int _vertexCount;
	private List<OutlineSection> _sections;
	private Bounds _bounds;
	private List<NavNode> _outlineNodes;
	private MeshFilter _meshFilter;

	/// <summary>
	/// Hide runs first, so an empty list leaves the outline hidden with VertexCount unchanged, and
	/// Movement mode returns before the renderer is enabled again.
	/// </summary>
	public void Show( List<NavNode> nodes )
	{
		Hide();

		if ( nodes.Count == 0 )
			return;

		if ( Mode == OutlineMode.Movement )
		{
			// Movement mode derives the count from the number of nodes; no mesh is built.
			_vertexCount = nodes.Count * 4;

			float minX = float.MaxValue;
			float maxX = float.MinValue;
			float minZ = float.MaxValue;
			float maxZ = float.MinValue;

			foreach ( var node in nodes )
			{
				Vector3 pos = node.transform.position;
				minX = Mathf.Min( minX, pos.x );
				maxX = Mathf.Max( maxX, pos.x );
				minZ = Mathf.Min( minZ, pos.z );
				maxZ = Mathf.Max( maxZ, pos.z );
			}

			Vector3 center = new Vector3( ( maxX + minX ) * 0.5f, 0.0f, ( maxZ + minZ ) * 0.5f );
			// Each node counts as a 1x1 tile, hence the +1: nodes at x = 0 and x = 2 give centre x
			// 1 and width 3.
			Vector3 size = new Vector3( Mathf.Abs( maxX - minX + 1.0f ), 1.0f, Mathf.Abs( maxZ - minZ + 1.0f ) );
			_bounds = new Bounds( center, size );
			
			if ( OutlineChanged != null )
				OutlineChanged( this );

			return;
		}
		else if ( !CompareNodes( nodes ) )
		{
			// _outlineNodes keeps the caller's list, so the Action-mode removals below also change
			// that list, and the next CompareNodes compares against the filtered set.
			_outlineNodes = nodes;

			if ( Mode == OutlineMode.Action && Arena.IsActive )
			{
				for ( int n = 0; n < _outlineNodes.Count; n++ )
				{
					if ( !Arena.Active.IsInArena( _outlineNodes[ n ] ) )
					{
						_outlineNodes.RemoveAt( n );
						// Step back so that the node shifted into slot n is checked too.
						n--;
					}
				}
			}

			_sections = new List<OutlineSection>();

			// Range draws all nodes as one section; every other mode gets one section per
			// connected group.
			if ( Mode != OutlineMode.Range )
			{
				var units = IsolateNodes( _outlineNodes );

				foreach ( var section in units )
				{
					var s = OutlineSection.Create( section, HeightOffset, CornerSegments, LineWidth );
					_sections.Add( s );
				}	
			}
			else
			{
				var s = OutlineSection.Create( nodes, HeightOffset, CornerSegments, LineWidth );
				_sections.Add( s );
			}

			BuildMesh();
		}
		else if ( SharedMesh != null )
			_vertexCount = SharedMesh.vertexCount;

		renderer.enabled = true;

		if ( OutlineChanged != null )
			OutlineChanged( this );
	}

	/// <summary>
	/// reset also zeroes VertexCount, which OutlineProjector takes to mean there is no outline to
	/// fit.
	/// </summary>
	public void Hide( bool reset = false )
	{
		renderer.enabled = false;
		if ( reset )
			_vertexCount = 0;
	}

	/// <summary>
	/// Returns true only when the counts match and every stored node is in other; order is ignored.
	/// </summary>
	private bool CompareNodes( List<NavNode> other )
	{
		if ( _outlineNodes == null || _outlineNodes.Count != other.Count )
			return false;


		return _outlineNodes.All( other.Contains );
	}

	private void BuildMesh()
	{
		var vertices = new List<Vector3>();
		var normals = new List<Vector3>();
		var uvs = new List<Vector2>();
		var triangles = new List<int>();

		foreach ( var section in _sections )
		{
			// Section indices start at 0, so they are shifted by the vertices already gathered;
			// this edits the section's own list, which works because each section reaches
			// BuildMesh once, right after Show creates it.
			if ( vertices.Count > 0 )
			{
				int last = vertices.Count;
				for ( int i = 0; i < section.Triangles.Count; i++ )
					section.Triangles[ i ] += last;
			}

			vertices.AddRange( section.Vertices );
			normals.AddRange( section.Normals );
			uvs.AddRange( section.Uv );
			triangles.AddRange( section.Triangles );
		}

		if ( SharedMesh == null )
		{
			SharedMesh = new Mesh();
			SharedMesh.MarkDynamic();
		}
		else
		{
			// Triangles are cleared before the new, possibly shorter, vertex array is assigned, so
			// the old indices are not checked against it.
			SharedMesh.triangles = null;
			SharedMesh.vertices = null;
			SharedMesh.normals = null;
			SharedMesh.uv = null;
		}

		SharedMesh.vertices = vertices.ToArray();
		SharedMesh.normals = normals.ToArray();
		SharedMesh.uv = uvs.ToArray();
		SharedMesh.triangles = triangles.ToArray();

		_vertexCount = vertices.Count;
	}




	/// <summary>
	/// Splits the nodes into groups joined through their four axis neighbours, with each node
	/// landing in exactly one group: A next to B and C apart gives [A, B] and [C]. stack is used
	/// first-in first-out, so the fill is breadth-first, and only neighbours still in the copied
	/// input list are taken.
	/// </summary>
	private IEnumerable<List<NavNode>> IsolateNodes( IEnumerable<NavNode> nodes )
	{
		var units = new List<List<NavNode>>();
		var stack = new List<NavNode>();
		var list = new List<NavNode>( nodes );

		while ( list.Count > 0 )
		{
			var node = list[ 0 ];
			stack.Add( node );

			var unit = new List<NavNode>()
			{
				node
			};

			list.RemoveAt( 0 );
			while ( stack.Count > 0 )
			{
				node = stack[ 0 ];
				stack.RemoveAt( 0 );

				var zPlus = node.GetNeighbourInDirection( NavLocalDirection.ZPluss, NavLinkFlag.None, NavNodeType.None );
				if ( zPlus != null && list.Contains( zPlus ) )
				{
					unit.Add( zPlus );
					stack.Add( zPlus );
					list.Remove( zPlus );
				}

				var zMinus = node.GetNeighbourInDirection( NavLocalDirection.ZMinus, NavLinkFlag.None, NavNodeType.None );
				if ( zMinus != null && list.Contains( zMinus ) )
				{
					unit.Add( zMinus );
					stack.Add( zMinus );
					list.Remove( zMinus );
				}

				var xPlus = node.GetNeighbourInDirection( NavLocalDirection.XPluss, NavLinkFlag.None, NavNodeType.None );
				if ( xPlus != null && list.Contains( xPlus ) )
				{
					unit.Add( xPlus );
					stack.Add( xPlus );
					list.Remove( xPlus );
				}

				var xMinus = node.GetNeighbourInDirection( NavLocalDirection.XMinus, NavLinkFlag.None, NavNodeType.None );
				if ( xMinus != null && list.Contains( xMinus ) )
				{
					unit.Add( xMinus );
					stack.Add( xMinus );
					list.Remove( xMinus );
				}
			}

			units.Add( unit );
		}

		return units;
	}


}
