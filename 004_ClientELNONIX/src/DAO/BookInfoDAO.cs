/*
 * Stores and reads book records and keeps each book's genre links and category rows in step with
 * it. Insert stores the book, replaces its category rows, then matches its genres by name against
 * the Genre table, adds the missing ones and links all of them to the book. The read methods fetch
 * whole tables through GetTable and join genres and categories onto the books in memory. Update
 * finds the stored book by file path, reuses its DbKey, keeps a non-empty Version and rewrites the
 * categories but not the genres. Delete removes a book's links and categories before the book
 * rows.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Client.ELNONIX.Objects;
using Synchronization.Objects;

namespace Client.ELNONIX.DAO
{
    public class BookInfoDAO : DaoDb
    {
        public async Task Insert(BookInfo book)
        {
            // The category rows and genre links written next are keyed by book.DbKey, so the book
            // is stored before them.
            await base.Insert(book);

            await UpdateCategories(book);
            await InsertGenres(book);
        }
        
        private void GenerateDbKeysForNewGenres(IEnumerable<Genre> genres)
        {
            foreach (Genre newGenre in genres)
            {
                newGenre.GenerateDbKey();
            }
        }
        
        private async Task InsertGenres(BookInfo book)
        {
            var genres = book.Genres;
            var genresFromDb = await GetTable<Genre>();
            var booksToGenresLinks = new List<BookToGenreLink>();
            // Left join on name: with book genres "A" and "B" and a stored "A" under key K1, the
            // result is (K1, "A") and (empty, "B"). An empty key marks a genre that is not stored
            // yet. If two stored rows share a name, both are linked.
            var allLinks = from genre in genres
                           join mg in genresFromDb on genre.Name equals mg.Name into mgs
                           from mg in mgs.DefaultIfEmpty()
                           select new Genre
                           {
                               DbKey = mg == null ? string.Empty : mg.DbKey,
                               Name = mg == null ? genre.Name : mg.Name
                           };
            // The array is built once so the two filters below do not each run the join again.
            var allLinksArray = allLinks as Genre[] ?? allLinks.ToArray();
            var newGenres = allLinksArray.Where(filteredGenre => string.IsNullOrEmpty(filteredGenre.DbKey)).ToArray();
            var linksToExistingGenres = allLinksArray.Where(genre => !string.IsNullOrEmpty(genre.DbKey)).Select(genre => new BookToGenreLink
            {
                BookIndex = book.DbKey,
                GenreIndex = genre.DbKey
            }).ToArray();
            
            if (newGenres.Length > 0)
            {
                // Keys are created before the insert so the links built just after can point at
                // them.
                GenerateDbKeysForNewGenres(newGenres);
                await base.InsertList(newGenres);

                booksToGenresLinks.AddRange(newGenres.Select(genre => new BookToGenreLink
                {
                    BookIndex = book.DbKey,
                    GenreIndex = genre.DbKey
                }));
            }
            
            if (linksToExistingGenres.Length > 0)
                booksToGenresLinks.AddRange(linksToExistingGenres);

            // Links to new and to existing genres are written in one call.
            await base.InsertList(booksToGenresLinks);
        }

        public async Task LoadGenres(BookInfo book)
        {
            // `links` is deferred and filtered by this book's key. The join keeps only linked
            // genres, so a book without links gets an empty array.
            var links = (await GetTable<BookToGenreLink>()).Where(item => item.BookIndex == book.DbKey);
            book.Genres = (from genre in await GetTable<Genre>()
                           join link in links on genre.DbKey equals link.GenreIndex
                           select genre).ToArray();
        }

        /// <summary>
        /// Bulk form reads each table once. `linksToGenres` is deferred, though, so the join runs
        /// again for every book in the loop. The same sequence is returned after its books are
        /// filled.
        /// </summary>
        private async Task<IEnumerable<BookInfo>> LoadGenres(IEnumerable<BookInfo> books)
        {
            var links = await GetTable<BookToGenreLink>();
            var genres = await GetTable<Genre>();

            var linksToGenres = from link in links
                                join genre in genres on link.GenreIndex equals genre.DbKey
                                select new { BookId = link.BookIndex, Genre = genre };
            foreach(var book in books)
            {
                var allLinksForBook = from item in linksToGenres
                                      where item.BookId == book.DbKey
                                      select item.Genre;

                book.Genres = allLinksForBook.ToArray();
            }

            return books;
        }

        private async Task DeleteGenreLinks(BookInfo book)
        {
            var links = (await GetTable<BookToGenreLink>()).Where(item => item.BookIndex == book.DbKey);
            await DeleteList(links);
        }

        /// <summary>
        /// Categories are set only when rows exist; otherwise the object's existing Categories stay
        /// as they were.
        /// </summary>
        private async Task LoadCategories(BookInfo book)
        {
            var links = await GetTable<CategorySubset>();
            var subsets = links.Where(subset => subset.BookIndex == book.DbKey).ToArray();
            if (subsets.Any())
                book.Categories = subsets.ToArray();
        }

        private async Task LoadCategories(IEnumerable<BookInfo> books)
        {
            var links = (await GetTable<CategorySubset>()).Select(subset => subset);
            foreach (var book in books)
            {
                var subsets = links.Where(item => item.BookIndex == book.DbKey);
                if (subsets.Any())
                {
                    book.Categories = subsets.ToArray();
                }
            }

        }

        /// <summary>
        /// Replaces rather than merges. Every stored row for this book is deleted, then the current
        /// set is stamped with the book's key and inserted. An empty set just leaves the book with
        /// no categories.
        /// </summary>
        private async Task UpdateCategories(BookInfo book)
        {
            var categories = await GetTable<CategorySubset>();
            var oldCategories = categories.Where(subset => subset.BookIndex == book.DbKey).ToArray();
            if (oldCategories.Any())
                await DeleteList(oldCategories);

            foreach (var category in book.Categories)
            {
                category.BookIndex = book.DbKey;
            }
            if (book.Categories.Length > 0)
                await InsertList(book.Categories);
        }

        private async Task DeleteCategories(BookInfo book)
        {
            var categories = await GetTable<CategorySubset>();
            var oldCategories = categories.Where(subset => subset.BookIndex == book.DbKey).ToArray();
            if (oldCategories.Any())
                await DeleteList(oldCategories);
        }

        /// <summary>
        /// Takes the first book whose UID matches and fills its genres and categories. Returns null
        /// when none matches.
        /// </summary>
        public async Task<BookInfo> GetByUID(string uid)
        {
            var book = (await GetTable<BookInfo>()).Where(bk => bk.UID == uid).ToList();
            if (book.Any())
            {
                await LoadGenres(book[0]);
                await LoadCategories(book[0]);
                return book[0];
            }
            return null;
        }
        
        public async Task<BookInfo> Get(string fileName)
        {
            var book = (await GetTable<BookInfo>()).Where(bk => bk.FilePath == fileName).ToList();
            if (book.Any())
            {
                await LoadGenres(book[0]);
                await LoadCategories(book[0]);
                return book[0];
            }
            return null;
        }

        /// <summary>
        /// Loads every book along with its genres and categories, using the bulk overloads.
        /// </summary>
        public async Task<BookInfoCollection> GetList()
        {
            var list = new BookInfoCollection();
            var books = await GetTable<BookInfo>();
            await LoadGenres(books);
            await LoadCategories(books);
            list.AddRange(books);
            return list;
        }

        public async Task InsertList(List<BookInfo> list)
        {
            await base.InsertList(list);
        }

        public async Task Update(BookInfo book)
        {
            var books = await GetTable<BookInfo>();
            // Books are matched by FilePath, not DbKey. If no book has this path, nothing is
            // written.
            var bookInList = books.Where(item => item.FilePath == book.FilePath).ToArray();
            if (bookInList.Any())
            {
                BookInfo current = bookInList.First();

                // A stored Version is never cleared. For example, with stored "2" and incoming
                // null, the book keeps "2", and a failed SyncLog entry records the attempt.
                if (!string.IsNullOrEmpty(current.Version) && string.IsNullOrEmpty(book.Version))
                {
                    book.Version = current.Version;

                    await new SyncLogDAO().Add(new SyncLog()
                    {
                        ErrorsInfo = "Book " + book.UID + " tried to update its version with null.",
                        Success = false, SynchronizationAttemptedAt = DateTime.Now,
                        ErrorType = SyncLog.LogType.NotSpecified
                    });
                }

                // The stored key is copied so base.Update targets the existing row.
                book.DbKey = current.DbKey;
                await base.Update(book);
                await UpdateCategories(book);
            }
        }

        /// <summary>
        /// Links and categories are removed first, using book.DbKey. After that, every stored book
        /// with the same FilePath is deleted, not just one.
        /// </summary>
        protected async Task Delete(BookInfo book)
        {
            await DeleteGenreLinks(book);
            await DeleteCategories(book);
            var books = await GetTable<BookInfo>();

            foreach (var item in books.Select(item => item).Where(bookInList => bookInList.FilePath == book.FilePath))
            {
                await base.Delete(item);
            }
        }
    }
}
