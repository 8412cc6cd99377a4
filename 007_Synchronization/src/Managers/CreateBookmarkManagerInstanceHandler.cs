/*
 * Factory callback that yields a bookmark manager for a given book file path.
 */
namespace Synchronization.Managers
{
    public delegate IBookmarkManager CreateBookmarkManagerInstanceHandler(string filePath);
}
