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
    /// The contents are never dragged away from their start here, so there is nothing to reset.
    /// </summary>
    public void ResetPosition()
    {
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
