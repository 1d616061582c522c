// Stand-in for UnityEngine's TextAsset: a text file under Resources/.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            _bytes = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(_bytes); }
        }
    }
}
