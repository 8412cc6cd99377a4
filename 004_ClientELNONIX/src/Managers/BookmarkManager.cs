/*
 * Stores and queries bookmarks on top of the DAO base class, and exposes them through the
 * synchronization manager interface. Reads load the whole feed and filter it by book path and
 * bookmark type. The non-deleted view is built on the view that includes deleted entries. Deletion
 * looks up the book's info record first and chooses between flagging the bookmark and removing it.
 * The int-typed overloads cast to the enum and concrete types, then delegate.
 */
using System.Collections;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources;
using Windows.Storage;
using Synchronization.Managers;
using Synchronization.Objects;

namespace Client.ELNONIX.Managers
{
    public class BookmarkManager : BookmarkDAO, IBookmarkManager
    {
        public BookmarkManager(string fileName) : base(fileName)
        {
        }

        public async Task<bool> DeleteCompletely(IBookMark bookmark)
        {
            return await base.Delete((BookMark)bookmark);
        }
        /// <summary>
        /// Returns false when the book has no info record. With synchronization enabled, the
        /// bookmark stays stored with IsDeleted set. Otherwise it is removed from the store.
        /// </summary>
        public async Task<bool> Delete(IBookMark bookmark)
        {
            var bookInfo = await new BookInfoManager().Get(bookmark.BookFilePath);
            if (bookInfo != null)
            { 
                if (bookInfo.SynchronizationEnabled)
                {
                    bookmark.IsDeleted = true;
                    await Update((BookMark)bookmark);
                    return true;
                }
                else
                {
                    return await this.DeleteCompletely(bookmark);
                }
            }
            else
                return false;

        }

        public async Task<List<BookMark>> GetBookBoundBookmarks(string bookPath, BookMarkType type)
        {
            var bookmarks = await base.LoadFeed();
            var bookBoundBookmarks = await GetBookBoundBookmarksIncludingDeletedOnes(bookPath, type);

            // Drops soft-deleted entries, so bookmarks flagged by Delete no longer appear here.
            return bookBoundBookmarks.Where(bookmark => !bookmark.IsDeleted).ToList();
        }

        public async Task<List<BookMark>> GetBookBoundBookmarksIncludingDeletedOnes(string bookPath, BookMarkType type)
        {
            var bookmarks = await base.LoadFeed();

            // The type is matched by its int value, so the enum is compared as stored on BookMark.
            return (bookmarks as List<BookMark>).Where(bookmark => bookmark.BookFilePath == bookPath && bookmark.BookmarkType == (int)type).ToList();
        }

        public async Task DeleteFile()
        {
            // Any failure while getting or deleting the file is swallowed, so callers never see an
            // exception from this method.
            try
            {
                var file = await GetFile();
                if (file != null) await file.DeleteAsync();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// The int is cast straight to BookMarkType, so an undefined number simply matches no
        /// bookmarks.
        /// </summary>
        public async Task<List<IBookMark>> GetBookBoundBookmarks(string bookPath, int type)
        {
            var list = (List<BookMark>)(await GetBookBoundBookmarks(bookPath, (BookMarkType)type));
            return list.ToList<IBookMark>();
        }

        public async Task<List<IBookMark>> GetBookBoundBookmarksIncludingDeletedOnes(string bookPath, int type)
        {
            var list = (List<BookMark>)(await GetBookBoundBookmarksIncludingDeletedOnes(bookPath, (BookMarkType)type));
            return list.ToList<IBookMark>();
        }

        void IBookmarkManager.DeleteFile()
        {
        }

        public async Task DeleteList(int type, string filePath)
        {
            await base.DeleteList((BookMarkType)type, filePath);
        }

        public async Task InsertList(IList<IBookMark> list)
        {
            var newList = new List<BookMark>();

            // Each entry is converted with `as`, so an item that is not a BookMark is added as
            // null.
            foreach (var book in list)
            {
                newList.Add(book as BookMark);
            }

            await base.InsertList(newList);
        }
    }
}
