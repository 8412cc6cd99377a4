namespace Reader.Shared.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// "tolstoy" gives "Tolstoy"; the rest of the text is left as it is.
        /// </summary>
        public static string ToUpperFirstCharacter(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return char.ToUpper(text[0]) + text.Substring(1);
        }
    }
}
