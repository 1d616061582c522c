// Stand-in for UnityEngine's Texture, Texture2D and RenderTexture (nothing is drawn: pixels are only kept).
namespace UnityEngine
{
    /// <summary>
    /// Keeps pixels in memory only; Apply uploads nothing, unlike Unity.
    /// </summary>
    public class Texture : Object
    {
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.height = height;
            _pixels = new Color[width * height];
        }

        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            _pixels = (Color[])colors.Clone();
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
    }
}
