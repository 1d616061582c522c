// Stand-in for NGUI 2's UIWidget (NGUI not available here): keeps its color, texture and material;
// nothing is drawn.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
    [SerializeField]
    private Color _color = Color.white;
    [SerializeField]
    private Texture _mainTexture;
    [SerializeField]
    private Material _material;

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public float alpha
    {
        get { return _color.a; }
        set { _color.a = value; }
    }

    public Texture mainTexture
    {
        get { return _mainTexture; }
        set { _mainTexture = value; }
    }

    /// <summary>
    /// Made on first use, so scripts can set textures on it as on the material a widget has in
    /// Unity.
    /// </summary>
    public Material material
    {
        get
        {
            if (_material == null)
            {
                _material = new Material((Shader)null);
            }
            return _material;
        }
    }

    /// <summary>
    /// Sizes the widget to its sprite or texture in NGUI; nothing has a size here.
    /// </summary>
    public void MakePixelPerfect()
    {
    }

    /// <summary>
    /// Asks NGUI to redraw the widget; nothing is drawn here.
    /// </summary>
    public void MarkAsChanged()
    {
    }
}
