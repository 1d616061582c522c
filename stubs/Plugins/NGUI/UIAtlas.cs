// Stand-in for NGUI 2's UIAtlas (NGUI not available here): keeps the atlas it redirects to.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    [SerializeField]
    private UIAtlas _replacement;

    public UIAtlas replacement
    {
        get { return _replacement; }
        set { _replacement = value; }
    }
}
