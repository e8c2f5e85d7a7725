/*
 * Positions the active children of its transform by index along a row or a column, or snaps them
 * to the nearest cell. Reposition is called from code or from the inspector's context menu.
 * Inactive children keep their positions and take no slot.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out the active children of its object in cells of cellWidth x cellHeight.
/// </summary>
public class TUIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        CellSnap,
        Horizontal,
        HorizontalReverse,
        Vertical,
        VerticalReverse
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>
    /// Places the active children in the grid's cells, in sibling order (CellSnap snaps each to its nearest cell).
    /// </summary>
    [ContextMenu("Execute")]
    public void Reposition()
    {
        List<Transform> children = new List<Transform>();
        foreach (Transform child in transform)
        {
            // Inactive children take no index, so the next active child moves up into their cell.
            if (child.gameObject.activeSelf)
                children.Add(child);
        }

        for (int i = 0; i < children.Count; i++)
        {
            Vector3 position = children[i].localPosition;

            switch (arrangement)
            {
                case Arrangement.CellSnap:
                    // A zero or negative cell size leaves that axis unchanged and avoids dividing
                    // by zero. With cellWidth 200, x = 290 gives round(1.45) = 1, so x becomes
                    // 200.
                    if (cellWidth > 0)
                        position.x = Mathf.Round(position.x / cellWidth) * cellWidth;
                    if (cellHeight > 0)
                        position.y = Mathf.Round(position.y / cellHeight) * cellHeight;
                    break;
                case Arrangement.Horizontal:
                    // The other axis is set to 0 and z is kept. The third active child (i = 2)
                    // with cellWidth 200 goes to x = 400.
                    position = new Vector3(cellWidth * i, 0, position.z);
                    break;
                case Arrangement.HorizontalReverse:
                    position = new Vector3(-cellWidth * i, 0, position.z);
                    break;
                case Arrangement.Vertical:
                    // Vertical runs downward, so i = 2 with cellHeight 200 gives y = -400;
                    // VerticalReverse runs upward.
                    position = new Vector3(0, -cellHeight * i, position.z);
                    break;
                case Arrangement.VerticalReverse:
                    position = new Vector3(0, cellHeight * i, position.z);
                    break;
            }

            children[i].localPosition = position;
        }
    }
}
