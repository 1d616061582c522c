// Stand-in for NGUI 2's UIFont (NGUI not available here): keeps the font it redirects to.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    [SerializeField]
    private UIFont _replacement;

    public UIFont replacement
    {
        get { return _replacement; }
        set { _replacement = value; }
    }
}
