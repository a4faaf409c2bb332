namespace Zebra.Sdk.Util.Internal
{
    internal static class StringUtilities
    {
        /// <summary>
        /// Drops one pair of surrounding double quotes, so "\"abc\"" gives "abc".
        /// </summary>
        public static string StripQuotes(string text)
        {
            if (text != null && text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }
    }
}
