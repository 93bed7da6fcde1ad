namespace BraviNo.Core
{
    public static class Utils
    {
        /// <summary>
        /// Escapes the five XML special characters; null gives an empty text.
        /// </summary>
        public static string EscapeXmlSpecialChars(string text)
        {
            if (text == null)
            {
                return "";
            }
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}
