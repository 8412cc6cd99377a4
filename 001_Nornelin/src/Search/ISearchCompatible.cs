/*
 * Implemented by views that handle a submitted search query and a search started by typing.
 */
namespace Nornelin.Search
{
    public interface ISearchCompatible
    {
        void HandleSearch(string query);
        void HandleSearchByTyping(string query);
    }
}
