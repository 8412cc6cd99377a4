using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Client.Synchorinization;
using Synchronization.DAO;
using Synchronization.Managers;
using Synchronization.Objects;

namespace Nornelin.Tests
{
	// In-memory stand-ins for the app's DAOs and managers (004), which keep their data in the
	// Windows app data folder.

	public class MemorySyncBookDAO : ISyncBookDAO
	{
		public readonly List<SyncBook> Books = new List<SyncBook>();

		public Task<SyncBookCollection> GetList()
		{
			var list = new SyncBookCollection();
			list.AddRange(Books);
			return Task.FromResult(list);
		}

		public Task Clear() { Books.Clear(); return Task.CompletedTask; }
		public Task Insert(SyncBook book) { Books.Add(book); return Task.CompletedTask; }
		public Task InsertList(List<SyncBook> list) { Books.AddRange(list); return Task.CompletedTask; }

		public Task Update(SyncBook book)
		{
			int index = Books.FindIndex(item => item.Id == book.Id);
			if (index > -1) Books[index] = book;
			return Task.CompletedTask;
		}
	}

	public class MemoryBookInfoManager : IBookInfoManager
	{
		public readonly List<IBookInfo> Books = new List<IBookInfo>();

		public Task<IBookInfo> Get(string fileName) { return Task.FromResult(Books.FirstOrDefault(book => book.FilePath == fileName)); }
		public Task<IBookInfo> GetByUID(string uid) { return Task.FromResult(Books.FirstOrDefault(book => book.UID == uid)); }
		public Task<IList<IBookInfo>> GetListS() { return Task.FromResult<IList<IBookInfo>>(Books.ToList()); }
		public Task Update(IBookInfo book) { return Task.CompletedTask; }
		public Task DeleteBook(IBookInfo book) { Books.Remove(book); return Task.CompletedTask; }
	}

	public class MemoryBookmarkManager : IBookmarkManager
	{
		public readonly List<IBookMark> Bookmarks = new List<IBookMark>();

		public Task<List<IBookMark>> GetBookBoundBookmarks(string bookPath, int type)
		{
			return Task.FromResult(Bookmarks.Where(b => b.BookFilePath == bookPath && b.BookmarkType == type && !b.IsDeleted).ToList());
		}

		public Task<List<IBookMark>> GetBookBoundBookmarksIncludingDeletedOnes(string bookPath, int type)
		{
			return Task.FromResult(Bookmarks.Where(b => b.BookFilePath == bookPath && b.BookmarkType == type).ToList());
		}

		public Task<bool> Delete(IBookMark bookmark) { bookmark.IsDeleted = true; return Task.FromResult(true); }
		public Task<bool> DeleteCompletely(IBookMark bookmark) { return Task.FromResult(Bookmarks.Remove(bookmark)); }
		public void DeleteFile() { Bookmarks.Clear(); }

		public Task DeleteList(int type, string filePath)
		{
			Bookmarks.RemoveAll(b => b.BookmarkType == type && b.BookFilePath == filePath);
			return Task.CompletedTask;
		}

		public Task InsertList(IList<IBookMark> list) { Bookmarks.AddRange(list); return Task.CompletedTask; }
	}

	public class MemoryCategoryManager : ICategoryManager
	{
		public readonly List<ICategory> Categories = new List<ICategory>();

		public Task<IEnumerable<ICategory>> GetSyncUserCategories() { return Task.FromResult<IEnumerable<ICategory>>(Categories.ToList()); }

		public Task InsertSyncUserCategories(IEnumerable<ICategory> items)
		{
			Categories.Clear();
			Categories.AddRange(items);
			return Task.CompletedTask;
		}
	}

	public class MemorySyncLogDAO : ISyncLogDAO
	{
		public SyncLogCollection Logs = new SyncLogCollection();

		public Task<SyncLogCollection> GetList() { return Task.FromResult(Logs); }
		public Task ReplaceList(SyncLogCollection list) { Logs = list; return Task.CompletedTask; }
	}

	/// <summary>
	/// One device's library, joined to the sync code the way SyncApiManager joins the app's
	/// managers.
	/// </summary>
	public class Device
	{
		public readonly MemorySyncBookDAO SyncBooks = new MemorySyncBookDAO();
		public readonly MemoryBookInfoManager Library = new MemoryBookInfoManager();
		public readonly MemoryBookmarkManager Bookmarks = new MemoryBookmarkManager();
		public readonly MemoryCategoryManager Categories = new MemoryCategoryManager();
		public readonly MemorySyncLogDAO Log = new MemorySyncLogDAO();
		public readonly Dictionary<string, int> SavedIndexes = new Dictionary<string, int>();
		public DateTime LastSync;

		public SyncStorage CreateStorage()
		{
			return new SyncStorage(SyncBooks, Library, path => Bookmarks, () => new Client.ELNONIX.Objects.BookMark(),
				(path, index) => SavedIndexes[path] = index, null, () => new Client.ELNONIX.Objects.CategorySubset(),
				Categories, () => new Client.ELNONIX.Objects.Category(), () => LastSync, time => LastSync = time);
		}

		public SyncManager CreateSyncManager(Nornelin.Api.Client.ApiClient client, AuthorizationRequestHandler authorize)
		{
			return new SyncManager(SyncBooks, Library, path => Bookmarks, () => new Client.ELNONIX.Objects.BookMark(),
				(path, index) => SavedIndexes[path] = index, null, authorize, client, Log,
				() => new Client.ELNONIX.Objects.CategorySubset(), Categories, () => new Client.ELNONIX.Objects.Category(),
				() => LastSync, time => LastSync = time);
		}
	}

	/// <summary>
	/// Uploads a book's file as BackgroundUploader does on Windows: its bytes posted to the upload
	/// address, its name in the Filename header.
	/// </summary>
	public class HttpUploader : IBackgroundUploader
	{
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

		public async Task<string> RequestUploadAsync(ILocalBook book, string uploadUrl, CancellationToken cancellationToken)
		{
			string path = ((SyncBook)book).FilePath;
			var request = new HttpRequestMessage(HttpMethod.Post, uploadUrl) { Content = new ByteArrayContent(Files[path]) };
			request.Headers.Add("Filename", path.Substring(path.LastIndexOf('\\') + 1));
			var response = await new HttpClient().SendAsync(request, cancellationToken);
			return response.IsSuccessStatusCode ? Guid.NewGuid().ToString() : "";
		}
	}
}
