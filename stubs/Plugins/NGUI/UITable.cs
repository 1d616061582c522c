// Stand-in for NGUI 2's UITable (NGUI not available here): stacks its active children in a column.
// Without drawn widgets a child has no bounds, so each row is cellHeight tall, scaled by the
// child's local y scale (a child scaled to 0 takes no room).
using UnityEngine;

public class UITable : MonoBehaviour
{
    public float cellHeight = 200f;

    /// <summary>
    /// Set to reposition at the end of the frame.
    /// </summary>
    public bool repositionNow;

    private void Start()
    {
        Reposition();
    }

    private void LateUpdate()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition()
    {
        UIGrid.Place(transform, child => new Vector3(0f, -cellHeight * child.localScale.y, 0f));
    }
}
