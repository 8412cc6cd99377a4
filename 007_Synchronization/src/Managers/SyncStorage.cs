using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Client.Synchorinization;
using Nornelin.Api.Data.Models;
using Synchronization.DAO;
using Synchronization.Objects;

namespace Synchronization.Managers
{
    /// <summary>
    /// The local storage the API client synchronizes: the sync records of the library's books and
    /// the user categories, loaded by LoadLocalCache and written back to the library by
    /// SaveChangesAsync.
    /// </summary>
    public class SyncStorage : ILocalStorage
    {
        private readonly SyncBookManager _bookManager;
        private readonly SyncCategoryManager _categoryManager;
        private readonly IBookInfoManager _bookInfoManager;
        private readonly LoadLastSyncTimeHandler _loadLastSyncTimeHandler;
        private readonly SaveLastSyncTimeHandler _saveLastSyncTimeHandler;

        private SyncBookCollection _books = new SyncBookCollection();
        private List<SyncCategory> _categories = new List<SyncCategory>();

        public SyncStorage(ISyncBookDAO dao,
            IBookInfoManager bookInfoManager,
            CreateBookmarkManagerInstanceHandler createBookmarkManagerInstanceHandler,
            CreateBookmarkInstanceHandler createBookmarkInstanceHandler,
            UpdateCurrentIndexInSettingsHandler updateIndexInSettingsHandler,
            FileOpeningHandler fileOpeningHandler,
            CreateCategorySubsetInstanceHandler createCategorySubsetInstanceHandler,
            ICategoryManager categoryDaoManager,
            SyncCategoryManager.CategoryInstanceHandler newCategoryInstanceHandler,
            LoadLastSyncTimeHandler loadLastSyncTimeHandler, SaveLastSyncTimeHandler saveLastSyncTimeHandler)
        {
            _bookManager = new SyncBookManager(dao, bookInfoManager, createBookmarkManagerInstanceHandler,
                createBookmarkInstanceHandler, updateIndexInSettingsHandler, createCategorySubsetInstanceHandler);
            _categoryManager = new SyncCategoryManager(categoryDaoManager, newCategoryInstanceHandler);
            _bookInfoManager = bookInfoManager;
            _loadLastSyncTimeHandler = loadLastSyncTimeHandler;
            _saveLastSyncTimeHandler = saveLastSyncTimeHandler;
        }

        public async Task LoadLocalCache()
        {
            _books = await _bookManager.GetList();
            _categories = (await _categoryManager.GetList()).ToList();
        }

        public ILocalBook CreateBook(Guid id)
        {
            var book = new SyncBook { Id = id };
            _books.Add(book);
            return book;
        }

        public ILocalBookmark CreateBookmark(ILocalBook book, Guid id)
        {
            var syncBook = (SyncBook)book;
            var bookmark = new SyncBookmark { Id = id };
            if (syncBook.Bookmarks == null)
                syncBook.Bookmarks = new List<ILocalBookmark>();
            syncBook.Bookmarks.Add(bookmark);
            return bookmark;
        }

        public ILocalPosition CreatePosition(ILocalBook book)
        {
            var position = new SyncPosition();
            ((SyncBook)book).Position = position;
            return position;
        }

        public ILocalCategory CreateCategory(Guid id)
        {
            var category = new SyncCategory { Id = id };
            _categories.Add(category);
            return category;
        }

        public ILocalCategoryDescriptor CreateCategoryDescriptor(ApiCategoryType type, Guid? id = null)
        {
            return new SyncCategoryDescriptor { Type = type, Id = id };
        }

        public IReadOnlyCollection<ILocalBook> GetBooks()
        {
            return _books;
        }

        public IReadOnlyCollection<ILocalCategory> GetCategories()
        {
            return _categories;
        }

        /// <summary>
        /// Null until a synchronization has been saved.
        /// </summary>
        public DateTimeOffset? GetLastSynchronizedUtc()
        {
            DateTime lastSync = _loadLastSyncTimeHandler();
            if (lastSync == default(DateTime))
                return null;
            return new DateTimeOffset(DateTime.SpecifyKind(lastSync, DateTimeKind.Utc));
        }

        /// <summary>
        /// Writes the records back to the library's books and categories. A book that the server
        /// reports deleted is deleted from the library when it is there with sync on.
        /// </summary>
        public async Task SaveChangesAsync(CancellationToken cancellationToken, DateTimeOffset? lastSynchronizedUtc = null)
        {
            await _bookManager.InsertList(_books);

            foreach (var deletedBook in _books.Where(book => book.IsDeleted).ToList())
            {
                var localBook = await _bookInfoManager.GetByUID(deletedBook.Id.ToString());
                if (localBook != null && localBook.SynchronizationEnabled)
                    await _bookInfoManager.DeleteBook(localBook);
            }

            await _categoryManager.InsertList(_categories);

            if (lastSynchronizedUtc.HasValue)
                _saveLastSyncTimeHandler(lastSynchronizedUtc.Value.UtcDateTime);
        }
    }
}
