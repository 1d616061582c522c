// Stand-in for NGUI 2's UIAnchor (NGUI not available here): keeps the screen side it sticks to.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public enum Side
    {
        BottomLeft,
        BottomRight
    }

    public Side side;
}
