using UnityEngine;

namespace RalviTra.Library.Extensions
{
    public static class TextAssetExtensions
    {
        /// <summary>
        /// The asset's text without a leading byte order mark, which XmlDocument.LoadXml rejects.
        /// </summary>
        public static string GetContentsWithoutBom(this TextAsset textAsset)
        {
            var text = textAsset.text;
            return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }
    }
}
