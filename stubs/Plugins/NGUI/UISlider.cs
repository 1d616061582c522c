// Stand-in for NGUI 2's UISlider (NGUI not available here): keeps its value; nothing is drawn.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    [SerializeField]
    private float _sliderValue = 1f;

    /// <summary>
    /// From 0 to 1; NGUI clamps values outside.
    /// </summary>
    public float sliderValue
    {
        get { return _sliderValue; }
        set { _sliderValue = Mathf.Clamp01(value); }
    }
}
