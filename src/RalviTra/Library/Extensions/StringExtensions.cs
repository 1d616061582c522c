using System.Text;

namespace RalviTra.Library.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the text with every white-space character (spaces, tabs, line breaks) left out.
        /// </summary>
        public static string RemoveWhiteSpaces(this string s)
        {
            var builder = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (!char.IsWhiteSpace(c))
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }
    }
}
