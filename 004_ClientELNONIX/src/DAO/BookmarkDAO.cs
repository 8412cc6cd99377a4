/*
 * Keeps the bookmarks for one book in a collection that the base class loads and saves through
 * LoadFeed and SaveFeed. Each operation loads the whole collection, changes it in memory and
 * writes it all back. Entries are matched by book file path, bookmark type and anchor index, and
 * some lookups skip entries flagged as deleted.
 */
using Client.ELNONIX.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Client.ELNONIX.DAO
{
    public class BookmarkDAO : DAOBase
    {
        /// <summary>
        /// Only the bare file name is kept for the storage name, so "books/novel.epub" is stored as
        /// "novel_bookmarks.bd".
        /// </summary>
        public BookmarkDAO(String fileName)
            : base(Path.GetFileNameWithoutExtension(fileName) + "_bookmarks.bd", typeof(BookMarkCollection))
        {

        }

        public async System.Threading.Tasks.Task Insert(BookMark bookmark)
        {
            IList bookmarks = await this.LoadFeed();
            bookmarks.Add(bookmark);

            await this.SaveFeed((BookMarkCollection)bookmarks);
        }

        public async System.Threading.Tasks.Task InsertList(List<BookMark> list)
        {
            IList bookmarks = await this.LoadFeed();
            ((BookMarkCollection)bookmarks).AddRange(list);

            await this.SaveFeed(bookmarks);
        }

        public async System.Threading.Tasks.Task Update(BookMark bookmark)
        {
            // The incoming object is marked dirty and stamped before it replaces the first
            // matching entry that is not deleted; if no entry matches, the collection is saved
            // back without the bookmark being added.
            bookmark.IsDirty = true;
            bookmark.LocalModified = DateTime.Now;

            IList bookmarks = await this.LoadFeed();

           for (int i = 0; i < bookmarks.Count; i++)
           {
               BookMark a = bookmarks[i] as BookMark;
               if (a.BookFilePath == bookmark.BookFilePath && a.BookmarkType == bookmark.BookmarkType && a.AnchorIndex == bookmark.AnchorIndex && a.IsDeleted == false)
               {
                   bookmarks[i] = bookmark;
                   break;
               }
           }

            await this.SaveFeed((BookMarkCollection)bookmarks);
        }

        /// <summary>
        /// Unlike Update, this lookup also matches entries flagged as deleted, and it returns null
        /// when nothing matches.
        /// </summary>
        protected async System.Threading.Tasks.Task<BookMark> GetOriginalObjectFromNew(BookMark bookmark)
        {
            IList bookmarks = await this.LoadFeed();

            for (int index = 0; index < bookmarks.Count; index++)
            {
                BookMark b = bookmarks[index] as BookMark;
                if (b.BookFilePath == bookmark.BookFilePath && b.BookmarkType == bookmark.BookmarkType && b.AnchorIndex == bookmark.AnchorIndex)
                {
                    return b;
                }
            }

            return null;
        }

        public async System.Threading.Tasks.Task<BookMark> Get(String bookPath, BookMarkType type, int startsAt, int endsAt)
        {
            BookMarkCollection bookmarks = (BookMarkCollection)await this.LoadFeed();

            // The anchor range is inclusive at both ends, so startsAt 10 and endsAt 20 match
            // anchors 10 and 20. The first match in collection order is returned.
            List<BookMark> foundBookmarks = bookmarks.Where(item => item.BookFilePath == bookPath &&
                        item.BookmarkType == (int)type && item.AnchorIndex >= startsAt && item.AnchorIndex <= endsAt && item.IsDeleted == false).ToList<BookMark>();

            if (foundBookmarks.Count > 0)
            {
                return foundBookmarks.First();
            }

            return null;
        }

        public async System.Threading.Tasks.Task<bool> Delete(BookMark bookmark)
        {
             BookMarkCollection bookmarks = (BookMarkCollection)await this.LoadFeed();
             bool result = false;

             // Deleted entries also match here, and only the first match is removed; the
             // collection is saved only when Remove succeeded.
             List<BookMark> foundBookmarks = bookmarks.Where(item => item.BookFilePath == bookmark.BookFilePath && item.AnchorIndex == bookmark.AnchorIndex && item.BookmarkType == bookmark.BookmarkType).ToList<BookMark>();

             if (foundBookmarks.Count > 0)
             {
                 result = bookmarks.Remove(foundBookmarks[0]);
                 if(result == true)
                 {
                    await this.SaveFeed(bookmarks);
                 }
             }

            return result;
        }

        public async System.Threading.Tasks.Task DeleteList(BookMarkType type, String filePath)
        {
            BookMarkCollection bookmarks = (BookMarkCollection)await this.LoadFeed();

            IEnumerable<BookMark> itemsToDelete = bookmarks.Where(item => item.BookFilePath == filePath && item.BookmarkType == (int)type);
            // Except is a set difference, so duplicate entries among those kept are collapsed into
            // one.
            IEnumerable<BookMark> results = bookmarks.Except(itemsToDelete);

            // The lazy query is materialised into a new collection before saving, leaving the
            // loaded collection untouched.
            BookMarkCollection tmp = new BookMarkCollection();
            tmp.AddRange(results);

            await this.SaveFeed(tmp);
        }
    }
}
