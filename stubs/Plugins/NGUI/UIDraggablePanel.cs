// Stand-in for NGUI 2's UIDraggablePanel (NGUI not available here): keeps its drag settings. Drags
// come from NGUI's touch input, which is not processed here, so the contents never scroll on their
// own.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
    /// <summary>
    /// How far a drag moves the contents along each axis.
    /// </summary>
    public Vector3 scale = Vector3.one;

    public Vector3 currentMomentum = Vector3.zero;

    /// <summary>
    /// Stops any scrolling; the contents are never dragged away from their start here.
    /// </summary>
    public void ResetPosition()
    {
        currentMomentum = Vector3.zero;
    }

    public void Press(bool pressed)
    {
    }

    public void Drag()
    {
    }

    public void Scroll(float delta)
    {
    }
}
