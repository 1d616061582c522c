// Stand-in for UnityEngine's Material and Shader (nothing is drawn: properties are only kept).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public bool isSupported
        {
            // Always false here, unlike Unity, where it is true when the shader can run on the
            // current hardware.
            get { return false; }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset { get; set; }

        public Color GetColor(string propertyName)
        {
            return _colors.GetValueOrDefault(propertyName);
        }

        public void SetColor(string propertyName, Color color)
        {
            _colors[propertyName] = color;
        }

        public Texture GetTexture(string propertyName)
        {
            return _textures.GetValueOrDefault(propertyName);
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            _textures[propertyName] = texture;
        }

        public void SetFloat(string propertyName, float value)
        {
            _floats[propertyName] = value;
        }
    }
}
