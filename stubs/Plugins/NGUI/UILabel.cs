// Stand-in for NGUI 2's UILabel (NGUI not available here): keeps its text; nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField]
    private string _text = string.Empty;

    public string text
    {
        get { return _text; }
        set { _text = value; }
    }
}
