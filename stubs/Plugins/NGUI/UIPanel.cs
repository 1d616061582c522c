// Stand-in for NGUI 2's UIPanel (NGUI not available here): keeps its clip range; nothing is drawn.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField]
    private Vector4 _clipRange;

    /// <summary>
    /// Center (x, y) and width (z) of the clipped area.
    /// </summary>
    public Vector4 clipRange
    {
        get { return _clipRange; }
        set { _clipRange = value; }
    }
}
