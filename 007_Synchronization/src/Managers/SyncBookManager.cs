/*
 * Merges the books kept in the sync store with the locally stored book records, in both
 * directions. GetList reads the stored sync books and, for each local book with synchronization
 * enabled and a GUID UID, either merges it into the matching stored record or appends a new one,
 * and attaches its bookmarks and notes. InsertList joins incoming books to local ones by UID and
 * copies non-dirty books' bookmarks, position, version and categories into local storage. It then
 * updates existing sync records and inserts the rest in one batch. Bookmark, bookmark manager and
 * category subset instances all come from injected handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nornelin.Api.Client.Synchorinization;
using Nornelin.Api.Data.Models;
using Synchronization.DAO;
using Synchronization.Objects;

namespace Synchronization.Managers
{
	public class SyncBookManager
	{
		/// <summary>
		/// Categories of this kind are matched by Id in AreCategoriesTheSame; every other kind is
		/// matched by kind alone.
		/// </summary>
		private const int IdentifiedCategoryKind = 255;

		private readonly ISyncBookDAO _dao;
		private readonly IBookInfoManager _bookInfoManager;
		private readonly CreateBookmarkInstanceHandler _createBookmarkInstanceHandler;
		private readonly CreateBookmarkManagerInstanceHandler _createBookmarkManagerInstanceHandler;
		private readonly CreateCategorySubsetInstanceHandler _createCategorySubsetInstanceHandler;

		/// <summary>
		/// Invoked with a file path and page index after a local book is overwritten; when null,
		/// that settings update is skipped.
		/// </summary>
		public UpdateCurrentIndexInSettingsHandler UpdateIndexInSettingsHandler { get; set; }

		public SyncBookManager(ISyncBookDAO dao, IBookInfoManager bookInfoManager, CreateBookmarkManagerInstanceHandler createBookmarkManagerInstanceHandler, CreateBookmarkInstanceHandler createBookmarkInstanceHandler, UpdateCurrentIndexInSettingsHandler updateIndexInSettingsHandler, CreateCategorySubsetInstanceHandler createCategorySubsetInstanceHandler)
		{
			_dao = dao;
			_bookInfoManager = bookInfoManager;
			_createBookmarkManagerInstanceHandler = createBookmarkManagerInstanceHandler;
			_createBookmarkInstanceHandler = createBookmarkInstanceHandler;
			UpdateIndexInSettingsHandler = updateIndexInSettingsHandler;
			_createCategorySubsetInstanceHandler = createCategorySubsetInstanceHandler;
		}

		/// <summary>
		/// Stored books with no enabled local counterpart are returned unchanged. When several
		/// stored records share an Id, only the first is merged.
		/// </summary>
		public async Task<SyncBookCollection> GetList()
		{
			var list = await _dao.GetList();

			var bookInfos = (await _bookInfoManager.GetListS()).Where(bookToSync => bookToSync.SynchronizationEnabled);

			foreach (var bi in bookInfos)
			{
				var book = bi;

				// TryParse runs before Guid.Parse, so a UID that is not a GUID matches nothing
				// instead of throwing.
				var dbBooks = list.Where(item => (Guid.TryParse(book.UID, out var guid)) && (item.Id.Equals(Guid.Parse(book.UID))));

				// Materialized once so that Any and First do not each run the query again.
				var syncBooks = dbBooks as SyncBook[] ?? dbBooks.ToArray();
				if (syncBooks.Any())
				{
					var sId = list.IndexOf(syncBooks.First());
					if (sId > -1)
					{
						// The bookmark list is replaced with a fresh read from the local file on
						// every call.
						list[sId] = GetBookMerged(list[sId], bi);
						list[sId].Bookmarks = await GetBookmarks(bi.FilePath);
					}
				}

				else if (Guid.TryParse(bi.UID, out var guid))
				{
					// The Id is set only after merging, so IsBookModified sees Guid.Empty and
					// marks every new record dirty.
					var sBook = new SyncBook();
					sBook = GetBookMerged(sBook, bi);
					sBook.Id = guid;

					sBook.Bookmarks = await GetBookmarks(bi.FilePath);
					list.Add(sBook);
				}
			}

			return list;
		}

		/// <summary>
		/// Returns null rather than an empty list when the local book has no categories. SKind is
		/// cast directly to ApiCategoryType.
		/// </summary>
		private IEnumerable<ILocalCategoryDescriptor> GetDescriptors(IBookInfo bi)
		{
			var cats =
				bi.SCategories.Select(subset => new SyncCategoryDescriptor
				{
					Id = subset.Id,
					Type = (ApiCategoryType)subset.SKind
				}).ToList();

			return cats.Count == 0 ? null : cats;
		}

		/// <summary>
		/// Turns off synchronization on stored books whose local counterpart has it turned off and
		/// is not new. The guid variable only receives TryParse's output.
		/// </summary>
		private SyncBookCollection MarkUnsynchronizedBooks(SyncBookCollection books, IEnumerable<IBookInfo> localBooks)
		{
			Guid guid;
			foreach (
				var index in
					from localBook in (from lBook in localBooks where Guid.TryParse(lBook.UID, out guid) select lBook)
					join book in books on Guid.Parse(localBook.UID) equals book.Id
					where !localBook.SynchronizationEnabled && book.SynchronizationEnabled && !localBook.IsNew
					select book
					into unsyncedBook
					select books.IndexOf(unsyncedBook)
					into index
					where index > -1
					select index)
			{
				books[index].SynchronizationEnabled = false;
			}
			return books;
		}

		/// <summary>
		/// Bookmarks are read first and notes are appended after them. Deleted entries are
		/// included, and CreateSyncBookmark copies their IsDeleted flag.
		/// </summary>
		private async Task<List<ILocalBookmark>> GetBookmarks(string filePath)
		{
			var manager = _createBookmarkManagerInstanceHandler.Invoke(filePath);

			var regularBookmarks = await manager.GetBookBoundBookmarksIncludingDeletedOnes(filePath, (int)BookmarkType.Bookmark);
			regularBookmarks.AddRange(await manager.GetBookBoundBookmarksIncludingDeletedOnes(filePath, (int)BookmarkType.Note));

			return regularBookmarks.Select(CreateSyncBookmark).Cast<ILocalBookmark>().ToList();
		}

		/// <summary>
		/// SelectionEnd is the anchor plus the word count of Content split on spaces, with empty
		/// entries dropped. For example, anchor 40 with "the quick  fox" gives 43. Null or empty
		/// content gives the anchor itself. A null Note or Content becomes "".
		/// </summary>
		private SyncBookmark CreateSyncBookmark(IBookMark localBookmark)
		{
			return new SyncBookmark
			{
				Id = localBookmark.Id,
				IsDirty = localBookmark.IsDirty,
				IsDeleted = localBookmark.IsDeleted,
				LocalModifiedUtc = localBookmark.LocalModified.ToUniversalTime(),
				Position = localBookmark.AnchorIndex,
				SelectionStart = localBookmark.AnchorIndex,
				SelectionEnd = string.IsNullOrEmpty(localBookmark.Content) ? localBookmark.AnchorIndex : localBookmark.AnchorIndex + localBookmark.Content.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).Count(),
				Type = localBookmark.BookmarkType,
				Version = localBookmark.Version,
				Color = localBookmark.Color,
				Note = localBookmark.Note ?? "",
				Content = localBookmark.Content ?? ""
			};
		}

		private SyncBook GetBookMerged(SyncBook book, IBookInfo localBook)
		{
			// Dirtiness is computed before any field below is overwritten, so it compares the
			// stored values with the local ones. Moving it later would compare the book with
			// itself.
			book.IsDirty = IsBookModified(book, localBook);

			book.Author = localBook.Author;
			book.Title = localBook.Title;

			if (book.Position == null)
				book.Position = new SyncPosition();

			// A LastOpened of DateTime.MinValue means the book was never opened, so the current
			// UTC time is used instead.
			book.Position.LocalModifiedUtc = localBook.LastOpened.Equals(DateTime.MinValue) ? (DateTimeOffset?)(new DateTimeOffset(DateTime.Now.ToUniversalTime())) : new DateTimeOffset(localBook.LastOpened.ToUniversalTime());
			book.SetCategories(GetDescriptors(localBook));

			// Must run before Value is overwritten. For example, stored 120, local 300 and an
			// opened book give IsDirty true, then Value becomes 300. A never-opened book is never
			// position-dirty.
			book.Position.IsDirty = (int)book.Position.Value != localBook.CurrentPageStartsAt && !localBook.LastOpened.Equals(DateTime.MinValue);

			book.Position.Value = localBook.CurrentPageStartsAt;

			book.LocalModifiedUtc = localBook.LastOpened.Equals(DateTime.MinValue) ? (DateTimeOffset?)(new DateTimeOffset(DateTime.Now.ToUniversalTime())) : new DateTimeOffset(localBook.LastOpened.ToUniversalTime());
			book.OpenedUtc = book.LocalModifiedUtc;

			book.SynchronizationEnabled = localBook.SynchronizationEnabled;

			book.FilePath = localBook.FilePath;
			// A local version that is not a GUID leaves the stored Version in place.
			if (Guid.TryParse(localBook.Version, out var version))
				book.Version = version;

			return book;
		}

		private bool AreCategoriesTheSame(SyncBook book, IBookInfo localBook)
		{
			//if there are no categories in both then the're equal
			if (book.SCategories.Count == 0 && localBook.SCategories.Length == 0)
				return true;

			//if one has categories and the other doesn return false
			if (book.SCategories.Count != localBook.SCategories.Length)
				return false;

			// Each side must have the same number of categories here.
			if (book.SCategories.Count != 0)
			{
				//make an array of current book categories
				var bookSubsetList = CastToICategorySubSetList(book.Categories);
				//first - check non-neglected categories. identity is the guid
				var matchedCats1 =
					(from cat in bookSubsetList
					 join catLoc in localBook.SCategories on cat.Id equals catLoc.Id
					 where cat.SKind == IdentifiedCategoryKind
					 select new { cat, catLoc }).Select(d => new { OnBook = d.cat.Id, OnLocal = d.catLoc.Id }).ToArray();
				//second - check the unsynced categories which means the cat has no GUID
				var matchedCats2 =
					(from cat in bookSubsetList
					 join catLoc in localBook.SCategories on cat.SKind equals catLoc.SKind
					 where cat.SKind != IdentifiedCategoryKind
					 select new { cat, catLoc }).Select(d => new { OnBook = d.cat.SKind, OnLocal = d.catLoc.SKind }).ToArray();
				// Every join match counts. Two same-kind, non-identified categories on each side
				// produce 4 matches against a count of 2, so they compare as different.
				return book.Categories.Count == matchedCats1.Length + matchedCats2.Length;
			}

			return false;
		}

		private bool IsBookModified(SyncBook book, IBookInfo localBook)
		{
			// A record with no Id has never been stored, and one with no Version has not been added
			// by the server yet (its file still uploading), so either is always dirty.
			if (book.Id == Guid.Empty || book.Version == null) return true;
			// Not modified only when author, title, sync flag and categories match and the
			// position agrees. A stored position must equal the local page, and a missing one
			// pairs only with a local page of 0 or less.
			if (book.Author.Equals(localBook.Author) && localBook.Title.Equals(book.Title) && (book.Position == null || ((int)book.Position.Value).Equals(localBook.CurrentPageStartsAt)) && ((book.Position != null) || (localBook.CurrentPageStartsAt <= 0)) && AreCategoriesTheSame(book, localBook) && (book.SynchronizationEnabled == localBook.SynchronizationEnabled))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Local books with sync disabled and incoming deleted books are ignored.
		/// </summary>
		public async Task InsertList(List<SyncBook> list)
		{
			Guid guid;
			var localBooks = from lBook in await _bookInfoManager.GetListS() where Guid.TryParse(lBook.UID, out guid) select lBook;
			var booksToSync = (from localBook in localBooks
							   join book in list on Guid.Parse(localBook.UID) equals book.Id
							   where localBook.SynchronizationEnabled && !book.IsDeleted
							   select new { LBook = localBook, Book = book }).ToList();
			var newBooks = new List<SyncBook>();
			// Fetched once before the loop, so existence checks see the store as it was before
			// this call.
			var syncedBooks = await _dao.GetList();

			foreach (var item in booksToSync)
			{
				// Only books that are not dirty overwrite local data; dirty ones are still stored
				// below.
				if (!item.Book.IsDirty)
					await UpdateLocalBook(item.LBook, item.Book);

				if (IsSyncBookExisting(item.Book, syncedBooks))
					await _dao.Update(item.Book);
				else
					newBooks.Add(item.Book);
			}

			// Runs even when there is nothing new, passing an empty list.
			await _dao.InsertList(newBooks);
		}

		private bool IsSyncBookExisting(SyncBook book, IEnumerable<SyncBook> items)
		{
			var matched = from item in items where item.Id == book.Id select item;

			return matched.Any();
		}

		/// <summary>
		/// All bookmarks and notes for the file are deleted before the incoming ones are inserted.
		/// Reversing the order would remove the new entries, and skipping the delete would
		/// duplicate them.
		/// </summary>
		private async Task UpdateLocalBook(IBookInfo bi, ILocalBook syncBook)
		{
			var manager = _createBookmarkManagerInstanceHandler.Invoke(bi.FilePath);

			await manager.DeleteList((int)BookmarkType.Bookmark, bi.FilePath);
			await manager.DeleteList((int)BookmarkType.Note, bi.FilePath);

			await manager.InsertList(ToBookmarks(syncBook.Bookmarks, bi.FilePath));

			bi.CurrentPageStartsAt = (int)syncBook.Position.Value;

			if (syncBook.Version.HasValue)
				bi.Version = syncBook.Version.ToString();

			bi.SCategories = CastToICategorySubSetList(syncBook.Categories);
			// Settings receive the page that was just copied from the incoming book.
			UpdateCurrentIndexInLocalSettings(bi.FilePath, bi.CurrentPageStartsAt);

			// The incoming UTC open time is stored as local time.
			if (syncBook.OpenedUtc.HasValue)
				bi.LastOpened = syncBook.OpenedUtc.Value.LocalDateTime;

			await _bookInfoManager.Update(bi);
		}

		private List<IBookMark> ToBookmarks(IEnumerable<ILocalBookmark> syncBookmarks, string filePath)
		{
			var bookmarks = new List<IBookMark>();
			foreach (var bookmark in syncBookmarks)
			{
				// Deleted incoming bookmarks are dropped. With no instance handler the result is
				// empty, so UpdateLocalBook leaves the file with no bookmarks.
				if (bookmark.IsDeleted || _createBookmarkInstanceHandler == null) continue;
				var lBook = _createBookmarkInstanceHandler.Invoke();
				lBook.AnchorIndex = (int)bookmark.Position;
				lBook.BookFilePath = filePath;
				lBook.BookmarkType = bookmark.Type;
				lBook.Color = bookmark.Color;
				lBook.Content = bookmark.Content;
				lBook.Id = bookmark.Id;
				// A missing modification time is replaced with the current local time.
				lBook.LocalModified = !bookmark.ModifiedUtc.HasValue ? DateTime.Now : bookmark.ModifiedUtc.Value.ToLocalTime().DateTime;
				lBook.Note = bookmark.Note;
				lBook.Version = bookmark.Version;
				bookmarks.Add(lBook);
			}

			return bookmarks;
		}

		private ICategorySubset[] CastToICategorySubSetList(IEnumerable<ILocalCategoryDescriptor> items)
		{
			var list = new List<ICategorySubset>();
			// Null input gives an empty array.
			if (items == null) return list.ToArray();
			list.AddRange(items.Select(item =>
			{
				var catSubset = _createCategorySubsetInstanceHandler.Invoke();
				catSubset.Id = item.Id;
				catSubset.SKind = (int)item.Type;
				return catSubset;
			}));

			return list.ToArray();
		}

		private void UpdateCurrentIndexInLocalSettings(string filePath, int index)
		{
			UpdateIndexInSettingsHandler?.Invoke(filePath, index);
		}

		/// <summary>
		/// Delegates to the DAO's Clear.
		/// </summary>
		public async Task Clear()
		{
			await _dao.Clear();
		}

	}
}
