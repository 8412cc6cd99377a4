using HtmlAgilityPack;

namespace Reader.Shared.Utilities
{
    public static class TextUtilities
    {
        /// <summary>
        /// The text of an HTML or XML fragment: the tags dropped and the entities decoded.
        /// </summary>
        public static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            var document = new HtmlDocument();
            document.LoadHtml(html);
            return HtmlEntity.DeEntitize(document.DocumentNode.InnerText).Trim();
        }
    }
}
