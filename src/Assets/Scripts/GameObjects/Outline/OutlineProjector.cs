/*
 * Fits an orthographic camera over every outline that has vertices, plus the nav spline, renders
 * them into a square render texture, and hands that texture to a Projector as _ShadowTex. Outline
 * changes only set a flag, so the camera renders once in the next LateUpdate; spline changes
 * render at once without refitting. Start subscribes the handlers and OnDestroy removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent( typeof( Camera ) )]
public class OutlineProjector : MonoBehaviour
{
	public Projector Projector;
	public List<Outline> Outlines;
	public NavSpline NavSpline;
	public int TextureSize = 1024;
	
	private RenderTexture _renderTexture;
	private bool _doRender;

	private void OnOutlineChanged( Outline outline )
	{
		SetProjectorSize();
	}

	private void OnNavSplineChanged()
	{
		camera.Render();
	}

	/// <summary>
	/// Outlines with VertexCount 0 are left out; if none are left, nothing changes.
	/// </summary>
	private void SetProjectorSize()
	{
		if ( Outlines.All( o => o.VertexCount <= 0 ) )
			return;

		Bounds bounds = Outlines.First( o => o.VertexCount > 0 ).Bounds;
		foreach ( var outline in Outlines )
		{
			if ( outline.VertexCount <= 0 )
				continue;

			bounds.Encapsulate( outline.Bounds );
		}

		if ( NavSpline.renderer.enabled )
			bounds.Encapsulate( NavSpline.renderer.bounds );
		
		// Reset center
		Vector3 center = bounds.center;
		center.y = 20.0f;
		bounds.center = center;
		transform.position = center;

		// Adds a 12.5% margin and takes half the larger horizontal side: an 8 x 4 box becomes 9 x
		// 4.5, which gives an orthographic size of 4.5 for both camera and projector.
		Vector3 size = bounds.size * 1.125f;
		float orthographicSize = Mathf.Max( size.x, size.z ) * 0.5f;

		camera.orthographicSize = orthographicSize;
		Projector.orthographicSize = orthographicSize;

		_doRender = true;
	}

	public void Start()
	{
		// Rounds to a power of two, so 1000 becomes 1024.
		TextureSize = Mathf.ClosestPowerOfTwo( TextureSize );
		_renderTexture = new RenderTexture( TextureSize, TextureSize, 0 );
		_renderTexture.wrapMode = TextureWrapMode.Clamp;
		_renderTexture.generateMips = false;

		camera.targetTexture = _renderTexture;
		Projector.material.SetTexture( "_ShadowTex", _renderTexture );

		Projector.enabled = false;
		// Both stay off until the first render, so the camera draws only on demand.
		camera.enabled = false;

		foreach ( var outline in Outlines )
		{
			outline.OutlineChanged += new Action<Outline>( OnOutlineChanged );
		}
		NavSpline.PathChanged += new Action( OnNavSplineChanged );
	}

	public void OnDestroy()
	{
		foreach ( var outline in Outlines )
		{
			if ( outline == null )
				continue;

			// A new delegate with the same target and method compares equal, so this removes the
			// handler added in Start.
			outline.OutlineChanged -= new Action<Outline>( OnOutlineChanged );
		}

		if ( NavSpline != null )
			NavSpline.PathChanged -= new Action( OnNavSplineChanged );
	}

	public void LateUpdate()
	{
		// Projector update trigger
		if ( _doRender )
		{
			_doRender = false;

			camera.enabled = true;
			camera.Render();
			camera.enabled = false;

			Projector.enabled = true;
		}
	}
}
