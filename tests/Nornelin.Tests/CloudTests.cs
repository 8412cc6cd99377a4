using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Client.ELNONIX.Objects;
using Nornelin.Api.Client;
using Nornelin.Api.Client.Synchorinization;
using Nornelin.Api.Data.Models;
using Nornelin.Stubs;
using Synchronization.Managers;
using Synchronization.Objects;
using Xunit;

namespace Nornelin.Tests
{
	/// <summary>
	/// The account, sync and rating jobs through the app's client code, against the stand-in
	/// server on 127.0.0.1.
	/// </summary>
	public class CloudTests : IAsyncLifetime
	{
		private SyncServer server;

		public async Task InitializeAsync() { server = await SyncServer.StartAsync(); }
		public Task DisposeAsync() { return server.StopAsync(); }

		private static ApiClient NewClient(string url)
		{
			return new ApiClient(url, new ApiDevice { Id = Guid.NewGuid(), Type = ApiDeviceType.Desktop, Resolution = new ApiDeviceResolution { Width = 1366, Height = 768 } });
		}

		private async Task<ApiClient> SignedIn(string userName)
		{
			var client = NewClient(server.Url);
			await client.RegisterAsync(new RegistrationRequest { UserName = userName, Password = "secret", Email = userName + "@mail.test" }, CancellationToken.None);
			Assert.True(await client.TryAuthorizeAsync(userName, "secret", null, CancellationToken.None));
			return client;
		}

		[Fact]
		public async Task RegisteredUsersSignInWithTheirPassword()
		{
			var client = NewClient(server.Url);
			var registered = await client.RegisterAsync(new RegistrationRequest { UserName = "reader", Password = "secret", Email = "reader@mail.test" }, CancellationToken.None);
			var taken = await client.RegisterAsync(new RegistrationRequest { UserName = "reader", Password = "other", Email = "other@mail.test" }, CancellationToken.None);

			Assert.True(registered.Success);
			Assert.False(taken.Success);
			Assert.Equal(RegistrationResult.UserNameExists, taken.Result);
			Assert.False(await client.TryAuthorizeAsync("reader", "wrong", null, CancellationToken.None));
			Assert.False(client.IsAuthorized);
			Assert.True(await client.TryAuthorizeAsync("reader", "secret", null, CancellationToken.None));
			Assert.True(client.IsAuthorized);
		}

		[Fact]
		public async Task ABooksDataAndCategoriesMadeOnOneDeviceArriveOnTheOther()
		{
			var clientA = await SignedIn("reader");
			var clientB = NewClient(server.Url);
			AuthorizationRequestHandler authorizeB = () => clientB.TryAuthorizeAsync("reader", "secret", null, CancellationToken.None);
			var bookId = Guid.NewGuid();
			var categoryId = Guid.NewGuid();
			var a = new Device();
			a.Library.Books.Add(new BookInfo
			{
				UID = bookId.ToString(), FilePath = @"Books\tale.fb2", Title = "Tale", Author = "Author", SynchronizationEnabled = true,
				CurrentPageStartsAt = 120, LastOpened = DateTime.Now.AddHours(-1),
				Categories = new[] { new CategorySubset { Kind = CategoryKind.Read }, new CategorySubset { Id = categoryId, Kind = CategoryKind.UserCreated } }
			});
			a.Bookmarks.Bookmarks.Add(new BookMark { Id = Guid.NewGuid(), BookFilePath = @"Books\tale.fb2", BookmarkType = (int)BookMarkType.Bookmark, AnchorIndex = 40, IsDirty = true, LocalModified = DateTime.Now });
			a.Bookmarks.Bookmarks.Add(new BookMark { Id = Guid.NewGuid(), BookFilePath = @"Books\tale.fb2", BookmarkType = (int)BookMarkType.Highlight, AnchorIndex = 50, Content = "two words", Note = "note", IsDirty = true, LocalModified = DateTime.Now });
			// A bookmark deleted before the book's first sync does not go to the server.
			a.Bookmarks.Bookmarks.Add(new BookMark { Id = Guid.NewGuid(), BookFilePath = @"Books\tale.fb2", BookmarkType = (int)BookMarkType.Bookmark, AnchorIndex = 60, IsDeleted = true, IsDirty = true, LocalModified = DateTime.Now });
			a.Categories.Categories.Add(new Category { Id = categoryId, Name = "Favourites", Kind = CategoryKind.UserCreated, IsDirty = true, LocalModified = DateTime.Now });
			// The same book imported on the other device has the same UID.
			var b = new Device();
			b.Library.Books.Add(new BookInfo { UID = bookId.ToString(), FilePath = @"Books\copy.fb2", Title = "Tale", Author = "Author", SynchronizationEnabled = true });

			// The server has no file of the book yet: the first sync uploads it, the next adds the book.
			var uploader = new HttpUploader();
			uploader.Files[@"Books\tale.fb2"] = new byte[] { 1, 2, 3 };
			var storage = a.CreateStorage();
			await storage.LoadLocalCache();
			await clientA.SynchronizeAsync(new ApiSynchronizationContext(storage, uploader) { UploadConfirmHandler = (books, ct) => { foreach (var book in books) book.UploadConfirmed = true; return Task.CompletedTask; } }, CancellationToken.None);
			Assert.True(await a.CreateSyncManager(clientA, null).Synchronize());
			await b.CreateSyncManager(clientB, authorizeB).Synchronize();

			// The book's address serves the uploaded file with its name.
			var onServer = await clientA.GetBookAsync(new GetBookRequest { BookId = bookId }, CancellationToken.None);
			var download = await new HttpClient().GetAsync(onServer.Book.DownloadUrl);
			Assert.Equal(new byte[] { 1, 2, 3 }, await download.Content.ReadAsByteArrayAsync());
			Assert.Equal("tale.fb2", download.Content.Headers.ContentDisposition.FileName);
			var bookOnB = b.Library.Books.Single();
			Assert.Equal(120, bookOnB.CurrentPageStartsAt);
			Assert.Equal(120, b.SavedIndexes[@"Books\copy.fb2"]);
			Assert.Equal(new[] { 40, 50 }, b.Bookmarks.Bookmarks.Select(m => m.AnchorIndex).OrderBy(i => i));
			Assert.Equal("note", b.Bookmarks.Bookmarks.Single(m => m.AnchorIndex == 50).Note);
			Assert.Contains(bookOnB.SCategories, c => c.Id == categoryId && c.SKind == (int)CategoryKind.UserCreated);
			Assert.Equal("Favourites", b.Categories.Categories.Single().Name);
			Assert.True(Assert.Single(a.Log.Logs).Success);
			Assert.Equal(SyncLog.LogType.Sync, a.Log.Logs.Single().ErrorType);
			Assert.Single(b.Log.Logs);

			// The category is deleted on A, as CategoryManager.Delete does with sync on.
			var category = a.Categories.Categories.Single();
			category.IsDeleted = true;
			category.IsDirty = true;
			category.LocalModified = DateTime.Now;
			Assert.True(await a.CreateSyncManager(clientA, null).Synchronize());
			await b.CreateSyncManager(clientB, authorizeB).Synchronize();

			Assert.Empty(a.Categories.Categories);
			Assert.Empty(b.Categories.Categories);
		}

		[Fact]
		public async Task RatingsShowMineTheAverageAndTheCount()
		{
			var mine = await SignedIn("reader");
			var other = await SignedIn("critic");

			await new RatingManager(mine).SubmitRating("Tale", "Author", 4, "Good", Guid.Empty);
			await new RatingManager(other).SubmitRating("Tale", "Author", 2, "Slow", Guid.Empty);
			var rating = await new RatingManager(mine).GetRating("Tale", "Author", Guid.Empty, true);

			Assert.Equal(4, rating.My.Value);
			Assert.Equal("Slow", Assert.Single(rating.Others).Text);
			Assert.Equal(3, rating.Average);
			Assert.Equal(2, rating.Count);
		}

		[Fact]
		public async Task AServerThatIsDownGivesFailureNotACrash()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
			listener.Stop();
			var client = NewClient(url);
			var device = new Device();

			bool synchronized = await device.CreateSyncManager(client, () => client.TryAuthorizeAsync("reader", "secret", null, CancellationToken.None)).Synchronize();

			Assert.False(synchronized);
			var log = Assert.Single(device.Log.Logs);
			Assert.False(log.Success);
			Assert.StartsWith("Connection error or API error.", log.ErrorsInfo);
			Assert.Null(await new RatingManager(client).GetRating("Tale", "Author", Guid.Empty, false));
		}
	}
}
