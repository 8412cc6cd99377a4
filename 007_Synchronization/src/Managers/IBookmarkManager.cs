using Synchronization.Objects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synchronization.Managers
{
    /// <summary>
    /// Bookmark storage for a single book. Deletion is soft unless DeleteCompletely is used.
    /// </summary>
    public interface IBookmarkManager
    {
        /// <summary>
        /// Gets the bookmarks attached to given book
        /// </summary>
        /// <param name="bookPath">Book to which bookmarks are bound</param>
        Task<List<IBookMark>> GetBookBoundBookmarks(string bookPath, int type);

        /// <summary>
        /// Gets the bookmarks attached to given book, including deleted bookmarks
        /// </summary>
        /// <param name="bookPath">Book to which bookmarks are bound</param>
        Task<List<IBookMark>> GetBookBoundBookmarksIncludingDeletedOnes(string bookPath, int type);

        /// <summary>
        /// Marks given bookmark as deleted and saves to DB
        /// </summary>
        /// <param name="bookmark">Bookmark to delete</param>
        Task<bool> Delete(IBookMark bookmark);

        /// <summary>
        /// Removes the bookmark completely from DB (including any markings of it being previously deleted)
        /// </summary>
        /// <param name="bookmark">Bookmark to remove</param>
        Task<bool> DeleteCompletely(IBookMark bookmark);

        /// <summary>
        /// Removes the bookmark file itself instead of marking individual entries.
        /// </summary>
        void DeleteFile();

        /// <summary>
        /// Deletes bookmarks of the given type from DB
        /// </summary>
        /// <param name="type">Type of bookmarks to delete</param>
        Task DeleteList(int type, string filePath);

        Task InsertList(IList<IBookMark> list);
    }
}
