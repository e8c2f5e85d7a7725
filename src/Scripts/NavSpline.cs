/*
 * Draws a movement path as a spline mesh lifted 0.25 units above the nodes, with a marker object
 * at the path's end and an optional action marker on a target node. Showing or hiding raises
 * PathChanged so listeners can react. Awake caches the required SplineMesh and hides everything,
 * so Show depends on Awake having run.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(SplineMesh))]
public class NavSpline : MonoBehaviour
{
	public GameObject MoveObject;
	
	public GameObject ActionObject;
	
	private SplineMesh _spline;
	
	public event Action PathChanged;
	
	/// <summary>
	/// from is placed before path. With fewer than two nodes the method returns early and leaves
	/// any earlier drawing in place. The first point is pushed 0.45 toward the second node and the
	/// last is pulled back 0.5 toward the previous one; interior nodes are used as they are.
	/// Example: nodes at x = 0, 1 and 2 give points at x 0.45, 1 and 1.5, each at height 0.25.
	/// </summary>
	public void Show(List<NavNode> path, NavNode from = null)
	{
		List<NavNode> nodes = new List<NavNode>();
		
		if (from != null)
		{
			nodes.Add(from);
		}
		
		if (path != null && path.Any())
		{
			nodes.AddRange(path);
		}
		
		if (nodes.Count < 2)
		{
			return;
		}
		
		this.ClearPath();
		
		List<Vector3> points = new List<Vector3>();
		Vector3 current = nodes[0].transform.position;
		Vector3 next = nodes[1].transform.position;
		Vector3 diff = (next - current).normalized;
		
		// Extend forward
		points.Add(current + diff * 0.45f + Vector3.up * 0.25f);
		
		// Add nodes
		for (int i = 1; i < nodes.Count - 1; i++)
		{
			points.Add(nodes[i].transform.position + Vector3.up * 0.25f);
		}
		
		// Extend end
		current = nodes[nodes.Count - 2].transform.position;
		next = nodes[nodes.Count - 1].transform.position;
		diff = (current - next).normalized;
		points.Add(next + diff * 0.5f + Vector3.up * 0.25f);
		
		this._spline.AddNodes(points);
		this._spline.BuildMesh();
		
		this.ShowMoveObject(nodes[nodes.Count - 1]);
		this.renderer.enabled = true;
		
		this.OnPathChanged();
	}

	/// <summary>
	/// The object is disabled first, so passing null simply hides it; with no ActionObject
	/// assigned, nothing happens.
	/// </summary>
	public void ShowActionObject(NavNode node)
	{
		if (this.ActionObject == null)
		{
			return;
		}
		
		this.ActionObject.SetActive(false);
		
		if (node != null)
		{
			this.ActionObject.transform.position = node.transform.position;
			this.ActionObject.SetActive(true);
		}
	}

	public void ShowMoveObject(NavNode node)
	{
		if (this.MoveObject == null)
		{
			return;
		}
		
		this.MoveObject.SetActive(false);
		
		if (node != null)
		{
			this.MoveObject.transform.position = node.transform.position;
			this.MoveObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// PathChanged fires even when no path was drawn.
	/// </summary>
	public void Hide()
	{
		this.ShowActionObject(null);
		this.ShowMoveObject(null);
		this.renderer.enabled = false;
		this.ClearPath();
		this.OnPathChanged();
	}
	
	private void ClearPath()
	{
		this._spline.Clear();
	}
	
	private void OnPathChanged()
	{
		if (this.PathChanged != null)
		{
			this.PathChanged();
		}
	}
	
	public void Awake()
	{
		this._spline = this.GetComponent<SplineMesh>();
		this.Hide();
	}
}
