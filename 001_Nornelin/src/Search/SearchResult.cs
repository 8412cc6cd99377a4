/*
 * Holds a search result's text and its selected portion.
 */
namespace Nornelin.Search
{
    public class SearchResult
    {
        public string Text { get; set; }
        public string SelectedText { get; set; }
    }
}
