/*
 * Deletes a stored book together with its bookmark, chapter and highlight lists, its sync record
 * when it has a version, its bookmark file, the book file and, for fb2, epub and txt books, a
 * folder named like the file without its extension. It also exposes the inherited lookups, listing
 * and update through the synchronization manager interface by casting between that interface and
 * BookInfo.
 */
using Client.ELNONIX.DAO;
using Client.ELNONIX.Objects;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage;

namespace Client.ELNONIX.Managers
{
    public class BookInfoManager : BookInfoDAO, Synchronization.Managers.IBookInfoManager
    {
        /// <summary>
        /// Takes the text after the last backslash, e.g. "C:\Books\a.epub" gives "a.epub"; with no
        /// backslash LastIndexOf returns -1, so the whole path is returned.
        /// </summary>
        private string GetFileNameFromPath(string path) { return path.Substring(path.LastIndexOf("\\") + 1); }

        public async Task DeleteBook(BookInfo book)
        {
            await this.Delete(book);

            BookmarkManager bookmarkManager = new BookmarkManager(this.GetFileNameFromPath(book.FilePath));
            await bookmarkManager.DeleteList(BookMarkType.Bookmark, book.FilePath);
            await bookmarkManager.DeleteList(BookMarkType.Chapter, book.FilePath);
            await bookmarkManager.DeleteList(BookMarkType.Highlight, book.FilePath);

            // The sync record is removed only for books with a version whose UID parses as a Guid;
            // otherwise it stays.
            if (book.Version != null)
            {
                Guid gBook;
                if (Guid.TryParse(book.UID, out gBook))
                    await new SyncBookDAO().Delete(gBook);
            }

            await bookmarkManager.DeleteFile();

            // Any failure while deleting the file or its folder is swallowed, so the method still
            // completes after the records above are gone.
            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(book.FilePath);
                await file.DeleteAsync();
                string extension = file.FileType;
                if ((extension.ToLower() == ".fb2") || (extension.ToLower() == ".epub") || (extension.ToLower()==".txt"))
                {
                    // Removes the last occurrence of the extension, e.g. "C:\Books\a.epub" becomes
                    // "C:\Books\a", and deletes that folder.
                    StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(book.FilePath.Remove(book.FilePath.LastIndexOf(extension, StringComparison.Ordinal), extension.Length));
                    if (folder != null)
                        await this.DeleteDirectory(folder);
                }
                file = null;
            }catch{ }
        }
        /// <summary>
        /// Recurses into subfolders first, then deletes files and finally the folder; failures on a
        /// single item are ignored, so parts may remain.
        /// </summary>
        private async Task DeleteDirectory(Windows.Storage.IStorageFolder dir)
        {
            var folders = await dir.GetFoldersAsync();
            foreach (var item in folders)
                await this.DeleteDirectory(item);

            var files = await dir.GetFilesAsync();
            foreach (var item in files)
            {
                try { await item.DeleteAsync(); }
                catch { }
            }

            try{ await dir.DeleteAsync(); }
            catch { }
        }

        public async Task DeleteBook(Synchronization.Objects.IBookInfo book)
        {
            // The cast throws if the book is not a BookInfo.
            await this.DeleteBook((BookInfo)book);
        }

        async Task<Synchronization.Objects.IBookInfo> Synchronization.Managers.IBookInfoManager.Get(string fileName)
        {
            return await this.Get(fileName);
        }

        async Task<Synchronization.Objects.IBookInfo> Synchronization.Managers.IBookInfoManager.GetByUID(string uid)
        {
            return await this.GetByUID(uid);
        }

        public async Task<IList<Synchronization.Objects.IBookInfo>> GetListS()
        {
            BookInfoCollection tmp = await this.GetList();
            List<Synchronization.Objects.IBookInfo> retval = new List<Synchronization.Objects.IBookInfo>();
            // Each item is copied into a new list typed by the interface.
            foreach (Client.ELNONIX.Objects.BookInfo item in tmp)
                retval.Add(item);
            return retval;
        }
        public async Task Update(Synchronization.Objects.IBookInfo book)
        {
            await base.Update((BookInfo)book);
        }
    }
}
