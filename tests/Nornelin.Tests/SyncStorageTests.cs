using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client.ELNONIX.Objects;
using Nornelin.Api.Client.Synchorinization;
using Nornelin.Api.Data.Models;
using Synchronization.Managers;
using Synchronization.Objects;
using Xunit;

namespace Nornelin.Tests
{
	public class SyncStorageTests
	{
		private const string FilePath = @"Books\tale.fb2";
		private readonly Guid bookId = Guid.NewGuid();
		private readonly Guid categoryId = Guid.NewGuid();
		private readonly Device device = new Device();

		public SyncStorageTests()
		{
			device.Library.Books.Add(new BookInfo
			{
				UID = bookId.ToString(),
				FilePath = FilePath,
				Title = "Tale",
				Author = "Author",
				SynchronizationEnabled = true,
				CurrentPageStartsAt = 120,
				LastOpened = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Local),
				Categories = new[] { new CategorySubset { Kind = CategoryKind.Read }, new CategorySubset { Id = categoryId, Kind = CategoryKind.UserCreated } }
			});
			device.Bookmarks.Bookmarks.Add(new BookMark { Id = Guid.NewGuid(), BookFilePath = FilePath, BookmarkType = (int)BookMarkType.Bookmark, AnchorIndex = 40 });
			device.Bookmarks.Bookmarks.Add(new BookMark { Id = Guid.NewGuid(), BookFilePath = FilePath, BookmarkType = (int)BookMarkType.Highlight, AnchorIndex = 50, Content = "two words", Note = "note" });
			device.Bookmarks.Bookmarks.Add(new BookMark { Id = Guid.NewGuid(), BookFilePath = FilePath, BookmarkType = (int)BookMarkType.Chapter, AnchorIndex = 1 });
			device.Categories.Categories.Add(new Category { Id = categoryId, Name = "Mine", Kind = CategoryKind.UserCreated, IsDirty = true, LocalModified = DateTime.Now });
		}

		[Fact]
		public async Task LibraryBookBecomesASyncBookWithPositionBookmarksAndCategories()
		{
			var storage = device.CreateStorage();
			await storage.LoadLocalCache();

			var book = Assert.Single(storage.GetBooks());
			Assert.Equal(bookId, book.Id);
			Assert.True(book.IsDirty);
			Assert.Equal(120, book.Position.Value);
			// Bookmarks and notes are synchronized, chapters are not.
			Assert.Equal(2, book.Bookmarks.Count);
			var note = book.Bookmarks.Single(b => b.Type == (int)BookmarkType.Note);
			Assert.Equal(52, note.SelectionEnd);
			Assert.Equal(new[] { ApiCategoryType.Read, ApiCategoryType.Custom }, book.Categories.Select(c => c.Type));
			Assert.Equal(categoryId, book.Categories.Last().Id);
			var category = Assert.Single(storage.GetCategories());
			Assert.Equal("Mine", category.DisplayName);
			Assert.True(category.IsNew());
			Assert.Null(storage.GetLastSynchronizedUtc());
		}

		[Fact]
		public async Task ServerChangesAreWrittenBackToTheLibrary()
		{
			var storage = device.CreateStorage();
			await storage.LoadLocalCache();
			var book = storage.GetBooks().Single();
			var serverTime = new DateTimeOffset(2026, 12, 2, 8, 30, 0, TimeSpan.Zero);

			// What SynchronizeAsync does with a book that the server returns.
			book.Read(new ApiBook { Id = bookId, Title = "Tale", Author = "Author", SynchronizationEnabled = true, Version = Guid.NewGuid(), OpenedUtc = serverTime });
			book.IsDirty = false;
			book.Position.Read(new ApiPosition { Value = 300, Version = Guid.NewGuid() });
			var bookmarkId = Guid.NewGuid();
			storage.CreateBookmark(book, bookmarkId).Read(new ApiBookmark { Id = bookmarkId, Type = (int)BookmarkType.Bookmark, Position = 250, Version = Guid.NewGuid(), ModifiedUtc = serverTime });
			await storage.SaveChangesAsync(CancellationToken.None, serverTime);

			var localBook = device.Library.Books.Single();
			Assert.Equal(300, localBook.CurrentPageStartsAt);
			Assert.Equal(300, device.SavedIndexes[FilePath]);
			Assert.Equal(serverTime.LocalDateTime, localBook.LastOpened);
			Assert.Equal(new[] { 40, 50, 250 }, device.Bookmarks.Bookmarks.Where(b => b.BookmarkType != (int)BookMarkType.Chapter).Select(b => b.AnchorIndex).OrderBy(i => i));
			Assert.Single(device.Bookmarks.Bookmarks, b => b.BookmarkType == (int)BookMarkType.Chapter);
			Assert.Equal(bookId, device.SyncBooks.Books.Single().Id);
			Assert.Equal(serverTime, storage.GetLastSynchronizedUtc());
		}

		[Fact]
		public async Task ABookDeletedOnTheServerLeavesTheLibrary()
		{
			var storage = device.CreateStorage();
			await storage.LoadLocalCache();
			var book = storage.GetBooks().Single();

			book.Read(new ApiBook { Id = bookId, IsDeleted = true, Version = Guid.NewGuid() });
			await storage.SaveChangesAsync(CancellationToken.None, DateTimeOffset.UtcNow);

			Assert.Empty(device.Library.Books);
		}

		[Fact]
		public async Task LogKeepsTwoDaysAndTheNewEntry()
		{
			var log = new MemorySyncLogDAO();
			log.Logs.Add(new SyncLog { SynchronizationAttemptedAt = DateTime.Now.AddDays(-4), ErrorsInfo = "old" });
			log.Logs.Add(new SyncLog { SynchronizationAttemptedAt = DateTime.Now.AddDays(-2).AddHours(-23), ErrorsInfo = "recent" });

			await new LogManager(log).AppendLog(new SyncLog { SynchronizationAttemptedAt = DateTime.Now, Success = true, ErrorsInfo = "new" });

			Assert.Equal(new[] { "recent", "new" }, log.Logs.Select(l => l.ErrorsInfo));
		}
	}
}
