namespace Ixrelio.Common.Model
{
    /// <summary>
    /// How a variable is written in phrases and step parameters: its key in braces, "{city}".
    /// </summary>
    public static class Variable
    {
        private const char OpenBracket = '{';
        private const char CloseBracket = '}';

        /// <summary>
        /// "city" becomes "{city}". Null counts as an empty key.
        /// </summary>
        public static string EnBracket(string key)
        {
            return OpenBracket + (key ?? string.Empty) + CloseBracket;
        }

        /// <summary>
        /// "{city}" becomes "city". Only one outer brace on each side is taken off; text without
        /// braces is returned as it is, null as null.
        /// </summary>
        public static string DeBracket(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var start = text[0] == OpenBracket ? 1 : 0;
            var end = text.Length > start && text[text.Length - 1] == CloseBracket ? text.Length - 1 : text.Length;
            return text.Substring(start, end - start);
        }
    }
}
