// Stand-in for NGUI 2's UIGrid (NGUI not available here): places its active children in a row or a
// column, one cell apart.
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
        int index = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            float z = child.localPosition.z;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * index, 0f, z)
                : new Vector3(0f, -cellHeight * index, z);
            index++;
        }
    }
}
