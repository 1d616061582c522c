// Stand-in for NGUI 2's UISprite (NGUI not available here): keeps its atlas and sprite name;
// nothing is drawn.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField]
    private UIAtlas _atlas;
    [SerializeField]
    private string _spriteName;

    public UIAtlas atlas
    {
        get { return _atlas; }
        set { _atlas = value; }
    }

    public string spriteName
    {
        get { return _spriteName; }
        set { _spriteName = value; }
    }
}
