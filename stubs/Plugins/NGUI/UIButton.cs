// Stand-in for NGUI 2's UIButton (NGUI not available here): keeps whether it is enabled; a tap is
// the handler its view wires being called.
using UnityEngine;

public class UIButton : UIButtonColor
{
    [SerializeField]
    private bool _isEnabled = true;

    public bool isEnabled
    {
        get { return _isEnabled; }
        set
        {
            if (_isEnabled != value)
            {
                _isEnabled = value;
                UpdateColor(value, false);
            }
        }
    }
}
