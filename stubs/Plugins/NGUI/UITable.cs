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
        float y = 0f;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            child.localPosition = new Vector3(0f, y, child.localPosition.z);
            y -= cellHeight * child.localScale.y;
        }
    }
}
