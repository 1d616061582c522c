// Stand-in for NGUI 2's UIGrid (NGUI not available here): places its active children in a row or a
// column, one cell apart.
using System;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    private void Start()
    {
        Reposition();
    }

    /// <summary>
    /// Child i goes to x = cellWidth * i (a row) or y = -cellHeight * i (a column), in child order;
    /// inactive children are skipped and keep their place.
    /// </summary>
    public void Reposition()
    {
        Vector3 cell = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth, 0f, 0f) : new Vector3(0f, -cellHeight, 0f);
        Place(transform, child => cell);
    }

    /// <summary>
    /// Places the active children of parent in child order, the first at x = y = 0 and each next one
    /// step(child) on from the one before; z is kept. UITable places its rows with it too.
    /// </summary>
    internal static void Place(Transform parent, Func<Transform, Vector3> step)
    {
        Vector3 position = Vector3.zero;
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            child.localPosition = new Vector3(position.x, position.y, child.localPosition.z);
            position += step(child);
        }
    }
}
