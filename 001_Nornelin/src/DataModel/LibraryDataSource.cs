/*
 * Keeps one shared LibraryDataSource whose observable BookCover list mirrors what
 * BookInfoManager.GetList returns. That static instance is created when the type is first used,
 * and its constructor waits for the first load. ReloadBooks later refills the same collection in
 * place, so anything bound to Books or AllBooks keeps a valid reference.
 */
using Client.ELNONIX;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Reader.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;
using Nornelin.DataModel.Objects;

namespace Nornelin.DataModel
{
    // ---------------------------------------------------------------------
    // provide the data for the library
    // ---------------------------------------------------------------------

    /// <summary>
    /// Holds the collection of book covers shown in the library.
    /// </summary>
    public class LibraryDataSource
    {
        public ObservableCollection<BookCover> books = new ObservableCollection<BookCover>();
        
        /// <summary>
        /// The collection is cleared and refilled rather than replaced, so bound views see one
        /// Clear followed by one Add per book.
        /// </summary>
        public async static Task ReloadBooks() {
            await current.ReloadBooksAsync();
        }

        public LibraryDataSource() {
            // RunSync makes construction block until the async load ends, so the static current
            // instance already holds books when any static member first reads it.
            AsyncUtilities.RunSync(() => Reload());
        }

        private async Task Reload() {
            await ReloadBooksAsync();
        }

        private async Task ReloadBooksAsync() {
            books.Clear();
            BookInfoManager bookHandler = new BookInfoManager();
            var bookList = await bookHandler.GetList();
            foreach (var info in bookList)
            {
                // Every entry is marked local and FilledIn, whatever the source record holds.
                this.books.Add(new BookCover()
                {
                    Author = info.Author,
                    Description = info.Description,
                    FilePath = info.FilePath,
                    ImagePath = info.TitleImagePath,
                    IsLocal = true,
                    Status = Status.FilledIn,
                    Title = info.Title,
                    UniqueIdentifier = info.UID
                });
            }
        }

        public ObservableCollection<BookCover> Books
        {
            get { return this.books; }
        }

        /// <summary>
        /// get the item by uniqueID
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <returns></returns>
        public static BookCover GetItem(string uniqueId) {
            var matches = current.Books.Where((item) => item.UniqueIdentifier.Equals(uniqueId));
            // Zero matches and duplicate identifiers both give null; for example, two covers
            // sharing one UID are not resolved.
            if (matches.Count() == 1) return matches.First();
            return null;
        }

        static LibraryDataSource current = new LibraryDataSource();

        public static IEnumerable<BookCover> AllBooks {
            get { return current.Books; }
        }

    }
}
