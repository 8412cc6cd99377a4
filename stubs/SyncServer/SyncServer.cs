// Stand-in for the cloud sync server that 002's ApiClient talks to, which can't be had here.
// It serves the routes the client calls, with 002's own request and response models, on
// 127.0.0.1 only. Its data lives in memory: accounts with their books, bookmarks, positions and
// categories, versions and modified times that move with every change, and ratings. Registration
// and tokens are a plain sign-in stand-in: a registered user name and password get a token, and a
// call that needs one is refused with 401 without it. The licence (activation code) service is a
// plain stand-in that refuses every code.
//
//     dotnet run --project stubs/SyncServer -- 5000     (listens on http://127.0.0.1:5000/)

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Nornelin.Api.Data.Models;

namespace Nornelin.Stubs
{
	public sealed class SyncServer
	{
		private sealed class Account
		{
			public string UserName;
			public string Email;
			public string Password;
			public readonly Dictionary<Guid, ApiBook> Books = new Dictionary<Guid, ApiBook>();
			public readonly Dictionary<Guid, ApiCategory> Categories = new Dictionary<Guid, ApiCategory>();
			// A book's uploaded file: its name and its bytes.
			public readonly Dictionary<Guid, KeyValuePair<string, byte[]>> Files = new Dictionary<Guid, KeyValuePair<string, byte[]>>();
		}

		private readonly object sync = new object();
		private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
		// Book (title and author) -> user name -> that user's rating of it.
		private readonly Dictionary<string, Dictionary<string, ApiRating>> ratings = new Dictionary<string, Dictionary<string, ApiRating>>();
		private readonly List<PutAutoRatingRequest> autoRatings = new List<PutAutoRatingRequest>();
		private DateTimeOffset lastTime;
		private WebApplication app;

		/// <summary>
		/// The server's address, ending with "/", as ApiClient takes it.
		/// </summary>
		public string Url { get; private set; }

		public static async Task Main(string[] args)
		{
			var server = await StartAsync(args.Length > 0 ? int.Parse(args[0]) : 5000);
			Console.WriteLine("Sync server listening on " + server.Url);
			await server.app.WaitForShutdownAsync();
		}

		/// <summary>
		/// Starts a server on the port of 127.0.0.1; port 0 takes a free one.
		/// </summary>
		public static async Task<SyncServer> StartAsync(int port = 0)
		{
			var server = new SyncServer();
			var builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseKestrel(options => options.Listen(IPAddress.Loopback, port));
			server.app = builder.Build();
			server.MapRoutes();
			await server.app.StartAsync();
			server.Url = server.app.Urls.First() + "/";
			return server;
		}

		public Task StopAsync()
		{
			return app.StopAsync();
		}

		private void MapRoutes()
		{
			Post<RegistrationRequest>("api/account/register", false, (a, r) => Register(r));
			Post<TokenRequest>("api/account/token", false, (a, r) => Token(r));
			app.MapGet("/api/account/info", context => Handle(context, true, a => Ok(new AccountInfoResponse
			{
				AccountInfo = new ApiAccountInfo { UserName = a.UserName, Email = a.Email, AccountPlan = ApiAccountPlan.FreeUnlimited, BookCount = a.Books.Values.Count(b => !b.IsDeleted), MaxBookCount = int.MaxValue, MaxSynchronizableBookCount = int.MaxValue }
			})));
			Post<AddBookRequest>("api/book/add", true, AddBook);
			Post<EditBookRequest>("api/book/edit", true, EditBook);
			Post<GetBookRequest>("api/book/get", true, (a, r) => Ok(new GetBookResponse { Book = View(Find(a, r.BookId, r.SkipDeleted), r.IncludeBookmarks, r.IncludePosition, null) }));
			Post<BulkGetBookRequest>("api/book/bulkget", true, (a, r) => Ok(new BulkGetBookResponse
			{
				Books = (r.BookIds ?? new List<Guid>()).Select(id => View(Find(a, id, r.SkipDeleted), r.IncludeBookmarks, r.IncludePosition, null)).Where(b => b != null).ToList()
			}));
			Post<QueryBookRequest>("api/books", true, QueryBooks);
			Post<DeleteBookRequest>("api/book/delete", true, DeleteBook);
			Post<PutAdditionRequest>("api/additions/put", true, PutAdditions);
			Post<DeleteAdditionRequest>("api/additions/delete", true, DeleteAdditions);
			Post<AddCategoryRequest>("api/category/add", true, AddCategory);
			Post<EditCategoryRequest>("api/category/edit", true, EditCategory);
			Post<QueryCategoryRequest>("api/categories", true, QueryCategories);
			Post<DeleteCategoryRequest>("api/category/delete", true, DeleteCategory);
			Post<PutRatingRequest>("api/rating/put", true, PutRating);
			Post<GetRatingRequest>("api/rating/get", false, GetRating);
			Post<PutAutoRatingRequest>("api/stat/put", false, (a, r) => { autoRatings.Add(r); return Ok(new PutAutoRatingResponse()); });
			app.MapPost("/api/book/upload", Upload);
			app.MapGet("/api/book/file/{id}/{name?}", Download);
			// The licence (activation code) service is not rebuilt: its stand-in refuses every code.
			app.MapPost("/service/SecuritySystem.asmx", RefuseActivation);
		}

		#region plumbing

		private void Post<TRequest>(string route, bool signedIn, Func<Account, TRequest, ApiResponseBase> handle)
		{
			app.MapPost("/" + route, async context =>
			{
				var request = JsonConvert.DeserializeObject<TRequest>(await new StreamReader(context.Request.Body).ReadToEndAsync());
				await Handle(context, signedIn, account => handle(account, request));
			});
		}

		/// <summary>
		/// A bearer token, when sent, must be valid; a call that needs an account must send one.
		/// </summary>
		private async Task Handle(HttpContext context, bool signedIn, Func<Account, ApiResponseBase> handle)
		{
			string header = context.Request.Headers.Authorization.ToString();
			Account account = null;
			bool refused;
			ApiResponseBase response = null;
			lock (sync)
			{
				refused = header.StartsWith("Bearer ") ? !tokens.TryGetValue(header.Substring(7), out account) : signedIn;
				if (!refused)
					response = handle(account);
			}
			if (refused)
			{
				context.Response.StatusCode = StatusCodes.Status401Unauthorized;
				return;
			}
			context.Response.ContentType = "application/json";
			await context.Response.WriteAsync(JsonConvert.SerializeObject(response));
		}

		private static T Ok<T>(T response) where T : ApiResponseBase
		{
			response.Success = true;
			return response;
		}

		private static T Refuse<T>(T response, string message) where T : ApiResponseBase
		{
			response.Success = false;
			response.ValidationErrors = new[] { new ApiValidationError { ErrorMessage = message } };
			return response;
		}

		/// <summary>
		/// A strictly increasing clock, so that every change has its own modified time.
		/// </summary>
		private DateTimeOffset Now()
		{
			DateTimeOffset now = DateTimeOffset.UtcNow;
			lastTime = now > lastTime ? now : lastTime.AddTicks(1);
			return lastTime;
		}

		/// <summary>
		/// A change made from the current version is taken; one made from an older version only
		/// when it was made later than what is stored.
		/// </summary>
		private static bool Accepts(Guid current, DateTimeOffset? storedLocalModifiedUtc, LocalVersion change)
		{
			return change != null && (change.Version == current || !(storedLocalModifiedUtc > change.LocalModifiedUtc));
		}

		private static ServerVersion VersionOf(Guid version, DateTimeOffset modifiedUtc)
		{
			return new ServerVersion { Version = version, ModifiedUtc = modifiedUtc };
		}

		/// <summary>
		/// Marks a book, bookmark, position or category deleted as of the device's change, with a
		/// new version.
		/// </summary>
		private ServerVersion MarkDeleted(dynamic item, DateTimeOffset localModifiedUtc)
		{
			item.IsDeleted = true;
			item.LocalModifiedUtc = localModifiedUtc;
			item.ModifiedUtc = Now();
			item.Version = Guid.NewGuid();
			return VersionOf((Guid)item.Version, (DateTimeOffset)item.ModifiedUtc);
		}

		#endregion

		#region accounts

		private RegistrationResponse Register(RegistrationRequest request)
		{
			var response = new RegistrationResponse();
			if (string.IsNullOrEmpty(request.UserName) || string.IsNullOrEmpty(request.Password))
				response.Result = RegistrationResult.InvalidRequest;
			else if (accounts.ContainsKey(request.UserName))
				response.Result = RegistrationResult.UserNameExists;
			else if (!string.IsNullOrEmpty(request.Email) && accounts.Values.Any(a => string.Equals(a.Email, request.Email, StringComparison.OrdinalIgnoreCase)))
				response.Result = RegistrationResult.EmailExists;
			else
			{
				var account = new Account { UserName = request.UserName, Email = request.Email, Password = request.Password };
				accounts[account.UserName] = account;
				if (request.RequestToken)
					response.Token = NewToken(account);
			}
			response.Success = response.Result == RegistrationResult.Success;
			return response;
		}

		private TokenResponse Token(TokenRequest request)
		{
			Account account;
			if (request.UserName == null || !accounts.TryGetValue(request.UserName, out account) || account.Password != request.Password)
				return Refuse(new TokenResponse(), "Wrong user name or password.");
			return Ok(new TokenResponse { Token = NewToken(account) });
		}

		private string NewToken(Account account)
		{
			string token = Guid.NewGuid().ToString("N");
			tokens[token] = account;
			return token;
		}

		#endregion

		#region books

		private static ApiBook Find(Account account, Guid id, bool? skipDeleted)
		{
			ApiBook book;
			return account.Books.TryGetValue(id, out book) && !(skipDeleted == true && book.IsDeleted) ? book : null;
		}

		/// <summary>
		/// When the book or any of its bookmarks or its position last changed.
		/// </summary>
		private static DateTimeOffset LastChange(ApiBook book)
		{
			var times = book.Bookmarks.Select(b => b.ModifiedUtc).Append(book.ModifiedUtc);
			return (book.Position == null ? times : times.Append(book.Position.ModifiedUtc)).Max();
		}

		/// <summary>
		/// A copy of the book as it is sent; bookmarks and position are left out only when asked.
		/// IsModified tells whether the book itself, not only its additions, changed since then.
		/// </summary>
		private static ApiBook View(ApiBook book, bool? includeBookmarks, bool? includePosition, DateTimeOffset? modifiedSinceUtc)
		{
			if (book == null)
				return null;
			var view = JsonConvert.DeserializeObject<ApiBook>(JsonConvert.SerializeObject(book));
			if (includeBookmarks == false)
				view.Bookmarks = null;
			if (includePosition == false)
				view.Position = null;
			view.IsModified = modifiedSinceUtc == null || book.ModifiedUtc > modifiedSinceUtc;
			return view;
		}

		private static List<ApiCategoryDescriptor> Descriptors(IReadOnlyCollection<CategoryDescriptorEditor> categories)
		{
			return categories?.Select(c => new ApiCategoryDescriptor { Type = c.Type, Id = c.Id }).ToList();
		}

		private void Write(ApiBook book, BookRequestBase request, DateTimeOffset localModifiedUtc)
		{
			book.Title = request.Title;
			book.Author = request.Author;
			book.OpenedUtc = request.OpenedUtc;
			book.SynchronizationEnabled = request.SynchronizationEnabled;
			book.Categories = Descriptors(request.Categories);
			book.LocalModifiedUtc = localModifiedUtc;
			book.ModifiedUtc = Now();
			book.Version = Guid.NewGuid();
		}

		private ApiResponseBase AddBook(Account account, AddBookRequest request)
		{
			if (account.Books.ContainsKey(request.BookId))
				return new AddBookResponse { ErrorType = AddingBookErrorType.AlreadyExists };
			// A book is added once its file is uploaded; its address ends with the file's name.
			KeyValuePair<string, byte[]> file;
			if (!account.Files.TryGetValue(request.BookId, out file))
				return new AddBookResponse { ErrorType = AddingBookErrorType.NotUploaded };
			var book = new ApiBook { Id = request.BookId, Bookmarks = new List<ApiBookmark>(), DownloadUrl = Url + "api/book/file/" + request.BookId + "/" + Uri.EscapeDataString(file.Key) };
			Write(book, request, request.LocalModifiedUtc);
			book.CreatedUtc = book.ModifiedUtc;
			account.Books[book.Id] = book;
			var response = new AddBookResponse
			{
				DownloadUrl = book.DownloadUrl,
				Version = VersionOf(book.Version, book.ModifiedUtc),
				Bookmarks = request.Bookmarks?.Select(editor => Descriptor(PutBookmark(book, editor))).ToList(),
				BookCount = account.Books.Values.Count(b => !b.IsDeleted),
				MaxBookCount = int.MaxValue,
				MaxSynchronizableBookCount = int.MaxValue
			};
			if (request.Position != null)
				response.Position = PutPosition(book, request.Position);
			return Ok(response);
		}

		private ApiResponseBase EditBook(Account account, EditBookRequest request)
		{
			ApiBook book = Find(account, request.BookId, false);
			if (book == null)
				return new EditBookResponse { ErrorType = EditingBookErrorType.NotExists };
			if (book.IsDeleted)
				return new EditBookResponse { ErrorType = EditingBookErrorType.AlreadyDeleted };
			if (!Accepts(book.Version, book.LocalModifiedUtc, request.Version))
				return Refuse(new EditBookResponse { ErrorType = EditingBookErrorType.InvalidRequest }, "Version conflict: the book has changed since.");
			Write(book, request, request.Version.LocalModifiedUtc);
			return Ok(new EditBookResponse { DownloadUrl = book.DownloadUrl, Version = VersionOf(book.Version, book.ModifiedUtc) });
		}

		private ApiResponseBase DeleteBook(Account account, DeleteBookRequest request)
		{
			ApiBook book = Find(account, request.BookId, false);
			if (book == null)
				return new DeleteBookResponse { ErrorType = DeletingBookErrorType.NotExists };
			if (!Accepts(book.Version, book.LocalModifiedUtc, request.Version))
				return Refuse(new DeleteBookResponse { ErrorType = DeletingBookErrorType.InvalidRequest }, "Version conflict: the book has changed since.");
			return Ok(new DeleteBookResponse { Version = MarkDeleted(book, request.Version.LocalModifiedUtc) });
		}

		private ApiResponseBase QueryBooks(Account account, QueryBookRequest request)
		{
			var matching = account.Books.Values
				.Where(b => !(request.SkipDeleted == true && b.IsDeleted))
				.Where(b => request.ModifiedSinceUtc == null || LastChange(b) > request.ModifiedSinceUtc)
				.ToList();
			Func<ApiBook, object> key;
			switch (request.OrderField ?? BookOrderField.ModifiedUtc)
			{
				case BookOrderField.CreatedUtc: key = b => b.CreatedUtc; break;
				case BookOrderField.OpenedUtc: key = b => b.OpenedUtc; break;
				case BookOrderField.Title: key = b => b.Title; break;
				case BookOrderField.Author: key = b => b.Author; break;
				default: key = b => LastChange(b); break;
			}
			var ordered = request.OrderDirection == OrderDirection.Descending ? matching.OrderByDescending(key) : matching.OrderBy(key);
			int skip = request.Skip ?? 0;
			var page = ordered.Skip(skip).Take(request.Take ?? int.MaxValue).ToList();
			return Ok(new QueryBookResponse
			{
				Books = page.Select(b => View(b, request.IncludeBookmarks, request.IncludePosition, request.ModifiedSinceUtc)).ToList(),
				LastModifiedUtc = matching.Count == 0 ? (DateTimeOffset?)null : matching.Max(LastChange),
				TotalCount = matching.Count,
				HasMore = skip + page.Count < matching.Count
			});
		}

		private async Task Upload(HttpContext context)
		{
			Account account;
			Guid bookId;
			var body = new MemoryStream();
			await context.Request.Body.CopyToAsync(body);
			lock (sync)
			{
				if (!tokens.TryGetValue(context.Request.Query["token"].ToString(), out account))
				{
					context.Response.StatusCode = StatusCodes.Status401Unauthorized;
					return;
				}
				if (!Guid.TryParse(context.Request.Query["bookId"], out bookId))
				{
					context.Response.StatusCode = StatusCodes.Status404NotFound;
					return;
				}
				// The uploader sends the file's name in the Filename header.
				string name = context.Request.Headers["Filename"].ToString();
				account.Files[bookId] = new KeyValuePair<string, byte[]>(string.IsNullOrEmpty(name) ? bookId.ToString() : name, body.ToArray());
			}
		}

		private async Task Download(HttpContext context)
		{
			KeyValuePair<string, byte[]>? file = null;
			Guid bookId;
			lock (sync)
			{
				if (Guid.TryParse(context.Request.RouteValues["id"] as string, out bookId))
					file = accounts.Values.Where(a => a.Files.ContainsKey(bookId)).Select(a => (KeyValuePair<string, byte[]>?)a.Files[bookId]).FirstOrDefault();
			}
			if (file == null)
			{
				context.Response.StatusCode = StatusCodes.Status404NotFound;
				return;
			}
			context.Response.Headers["Content-Disposition"] = new System.Net.Mime.ContentDisposition { FileName = file.Value.Key }.ToString();
			await context.Response.Body.WriteAsync(file.Value.Value);
		}

		/// <summary>
		/// Answers a registration or re-registration with the refusal of its serial.
		/// </summary>
		private static Task RefuseActivation(HttpContext context)
		{
			context.Response.ContentType = "application/soap+xml; charset=utf-8";
			return context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\"><soap12:Body><RegisterResponse xmlns=\"http://tempuri.org/\"><RegisterResult>BadSerial</RegisterResult></RegisterResponse></soap12:Body></soap12:Envelope>");
		}

		#endregion

		#region bookmarks and positions

		private static ServerDescriptor Descriptor(ApiBookmark bookmark)
		{
			return new ServerDescriptor { Id = bookmark.Id, Version = bookmark.Version, ModifiedUtc = bookmark.ModifiedUtc };
		}

		private ApiBookmark PutBookmark(ApiBook book, BookmarkEditor editor)
		{
			var bookmark = book.Bookmarks.FirstOrDefault(b => b.Id == editor.Id);
			if (bookmark == null)
			{
				bookmark = new ApiBookmark { Id = editor.Id };
				book.Bookmarks.Add(bookmark);
			}
			bookmark.Type = editor.Type;
			bookmark.Position = editor.Position;
			bookmark.SelectionStart = editor.SelectionStart;
			bookmark.SelectionEnd = editor.SelectionEnd;
			bookmark.Color = editor.Color;
			bookmark.Note = editor.Note;
			bookmark.Content = editor.Content;
			bookmark.IsDeleted = false;
			bookmark.LocalModifiedUtc = editor.Version?.LocalModifiedUtc;
			bookmark.ModifiedUtc = Now();
			if (bookmark.CreatedUtc == default(DateTimeOffset))
				bookmark.CreatedUtc = bookmark.ModifiedUtc;
			bookmark.Version = Guid.NewGuid();
			return bookmark;
		}

		private ServerVersion PutPosition(ApiBook book, PositionEditor editor)
		{
			if (book.Position == null)
				book.Position = new ApiPosition();
			book.Position.Value = editor.Value;
			book.Position.IsDeleted = false;
			book.Position.LocalModifiedUtc = editor.Version?.LocalModifiedUtc;
			book.Position.ModifiedUtc = Now();
			if (book.Position.CreatedUtc == default(DateTimeOffset))
				book.Position.CreatedUtc = book.Position.ModifiedUtc;
			book.Position.Version = Guid.NewGuid();
			return VersionOf(book.Position.Version, book.Position.ModifiedUtc);
		}

		/// <summary>
		/// New bookmarks and a first position come back as added, changed ones as updated, and
		/// changes made from an older version than the newer stored one as not updated.
		/// </summary>
		private ApiResponseBase PutAdditions(Account account, PutAdditionRequest request)
		{
			var added = new List<AdditionDescriptor>();
			var updated = new List<AdditionDescriptor>();
			var notUpdated = new List<AdditionDescriptor>();
			foreach (var editor in request.Additions ?? new AdditionEditor[0])
			{
				ApiBook book = Find(account, editor.BookId, true);
				if (book == null)
					return Refuse(new PutAdditionResponse(), "Book #" + editor.BookId + " not found.");
				var add = new AdditionDescriptor { BookId = book.Id, Bookmarks = new List<ServerDescriptor>() };
				var update = new AdditionDescriptor { BookId = book.Id, Bookmarks = new List<ServerDescriptor>() };
				var keep = new AdditionDescriptor { BookId = book.Id, Bookmarks = new List<ServerDescriptor>() };
				foreach (var bookmarkEditor in editor.Bookmarks ?? new BookmarkEditor[0])
				{
					var stored = book.Bookmarks.FirstOrDefault(b => b.Id == bookmarkEditor.Id);
					if (stored == null)
						((List<ServerDescriptor>)add.Bookmarks).Add(Descriptor(PutBookmark(book, bookmarkEditor)));
					else if (Accepts(stored.Version, stored.LocalModifiedUtc, bookmarkEditor.Version))
						((List<ServerDescriptor>)update.Bookmarks).Add(Descriptor(PutBookmark(book, bookmarkEditor)));
					else
						((List<ServerDescriptor>)keep.Bookmarks).Add(Descriptor(stored));
				}
				if (editor.Position != null)
				{
					if (book.Position == null)
						add.Position = PutPosition(book, editor.Position);
					else if (Accepts(book.Position.Version, book.Position.LocalModifiedUtc, editor.Position.Version))
						update.Position = PutPosition(book, editor.Position);
					else
						keep.Position = VersionOf(book.Position.Version, book.Position.ModifiedUtc);
				}
				foreach (var pair in new[] { Tuple.Create(add, added), Tuple.Create(update, updated), Tuple.Create(keep, notUpdated) })
				{
					if (pair.Item1.Bookmarks.Count > 0 || pair.Item1.Position != null)
						pair.Item2.Add(pair.Item1);
				}
			}
			return Ok(new PutAdditionResponse { AddedAdditions = added, UpdatedAdditions = updated, NotUpdatedAdditions = notUpdated });
		}

		private ApiResponseBase DeleteAdditions(Account account, DeleteAdditionRequest request)
		{
			ApiBook book = request.BookId == null ? null : Find(account, request.BookId.Value, true);
			if (book == null)
				return Refuse(new DeleteAdditionResponse(), "Book #" + request.BookId + " not found.");
			var descriptor = new AdditionDescriptor { BookId = book.Id, Bookmarks = new List<ServerDescriptor>() };
			foreach (var local in request.Bookmarks ?? new LocalDescriptor[0])
			{
				var bookmark = book.Bookmarks.FirstOrDefault(b => b.Id == local.Id);
				if (bookmark == null)
					return Refuse(new DeleteAdditionResponse(), "Bookmark #" + local.Id + " not found.");
				MarkDeleted(bookmark, local.LocalModifiedUtc);
				((List<ServerDescriptor>)descriptor.Bookmarks).Add(Descriptor(bookmark));
			}
			if (request.Position != null && book.Position != null)
			{
				descriptor.Position = MarkDeleted(book.Position, request.Position.LocalModifiedUtc);
			}
			return Ok(new DeleteAdditionResponse { Additions = new[] { descriptor } });
		}

		#endregion

		#region categories

		private ApiResponseBase AddCategory(Account account, AddCategoryRequest request)
		{
			if (account.Categories.ContainsKey(request.Id))
				return new AddCategoryResponse { ErrorType = AddingCategoryErrorType.AlreadyExists };
			var category = new ApiCategory { Id = request.Id, DisplayName = request.DisplayName, LocalModifiedUtc = request.LocalModifiedUtc, ModifiedUtc = Now(), Version = Guid.NewGuid() };
			category.CreatedUtc = category.ModifiedUtc;
			account.Categories[category.Id] = category;
			return Ok(new AddCategoryResponse { Version = VersionOf(category.Version, category.ModifiedUtc) });
		}

		private ApiResponseBase EditCategory(Account account, EditCategoryRequest request)
		{
			ApiCategory category;
			if (!account.Categories.TryGetValue(request.Id, out category))
				return new EditCategoryResponse { ErrorType = EditingCategoryErrorType.NotExists };
			if (category.IsDeleted)
				return new EditCategoryResponse { ErrorType = EditingCategoryErrorType.AlreadyDeleted };
			if (!Accepts(category.Version, category.LocalModifiedUtc, request.Version))
				return Refuse(new EditCategoryResponse { ErrorType = EditingCategoryErrorType.InvalidRequest }, "Version conflict: the category has changed since.");
			category.DisplayName = request.DisplayName;
			category.LocalModifiedUtc = request.Version.LocalModifiedUtc;
			category.ModifiedUtc = Now();
			category.Version = Guid.NewGuid();
			return Ok(new EditCategoryResponse { Version = VersionOf(category.Version, category.ModifiedUtc) });
		}

		private ApiResponseBase DeleteCategory(Account account, DeleteCategoryRequest request)
		{
			ApiCategory category;
			if (!account.Categories.TryGetValue(request.Id, out category))
				return new DeleteCategoryResponse { ErrorType = DeletingCategoryErrorType.NotExists };
			if (!Accepts(category.Version, category.LocalModifiedUtc, request.Version))
				return Refuse(new DeleteCategoryResponse { ErrorType = DeletingCategoryErrorType.InvalidRequest }, "Version conflict: the category has changed since.");
			return Ok(new DeleteCategoryResponse { Version = MarkDeleted(category, request.Version.LocalModifiedUtc) });
		}

		private ApiResponseBase QueryCategories(Account account, QueryCategoryRequest request)
		{
			var categories = account.Categories.Values
				.Where(c => !(request.SkipDeleted == true && c.IsDeleted))
				.Where(c => request.ModifiedSinceUtc == null || c.ModifiedUtc > request.ModifiedSinceUtc)
				.OrderBy(c => c.ModifiedUtc)
				.ToList();
			return Ok(new QueryCategoryResponse { Categories = categories, LastModifiedUtc = categories.Count == 0 ? (DateTimeOffset?)null : categories.Max(c => c.ModifiedUtc) });
		}

		#endregion

		#region ratings

		/// <summary>
		/// A book is rated by its title and author; a book id stands for those of the account's
		/// book.
		/// </summary>
		private static string RatingKey(Account account, Guid? bookId, string title, string author)
		{
			ApiBook book = account != null && bookId != null ? Find(account, bookId.Value, false) : null;
			if (book != null)
			{
				title = book.Title;
				author = book.Author;
			}
			return string.IsNullOrEmpty(title) ? null : (title + "\n" + author).ToLowerInvariant();
		}

		private ApiResponseBase PutRating(Account account, PutRatingRequest request)
		{
			string key = RatingKey(account, request.BookId, request.Title, request.Author);
			if (key == null || request.Value == null)
				return Refuse(new PutRatingResponse(), "A rating needs a book and a value.");
			Dictionary<string, ApiRating> bookRatings;
			if (!ratings.TryGetValue(key, out bookRatings))
				ratings[key] = bookRatings = new Dictionary<string, ApiRating>();
			ApiRating rating;
			DateTimeOffset now = Now();
			if (!bookRatings.TryGetValue(account.UserName, out rating))
				bookRatings[account.UserName] = rating = new ApiRating { CreatedUtc = now };
			rating.Value = request.Value.Value;
			rating.Text = request.Text;
			rating.ModifiedUtc = now;
			rating.Version = Guid.NewGuid();
			return Ok(new PutRatingResponse());
		}

		private ApiResponseBase GetRating(Account account, GetRatingRequest request)
		{
			if ((request.BookId != null || request.IncludeMy == true) && account == null)
				return Refuse(new GetRatingResponse(), "Sign in to see your own ratings.");
			string key = RatingKey(account, request.BookId, request.Title, request.Author);
			Dictionary<string, ApiRating> bookRatings;
			if (key == null || !ratings.TryGetValue(key, out bookRatings))
				bookRatings = new Dictionary<string, ApiRating>();
			Func<KeyValuePair<string, ApiRating>, PublicRating> show = r => new PublicRating { Author = r.Key, Value = r.Value.Value, Text = r.Value.Text, CreatedUtc = r.Value.CreatedUtc, ModifiedUtc = r.Value.ModifiedUtc };
			return Ok(new GetRatingResponse
			{
				My = request.IncludeMy == true ? bookRatings.Where(r => r.Key == account.UserName).Select(show).FirstOrDefault() : null,
				Others = request.IncludeOthers == true ? bookRatings.Where(r => account == null || r.Key != account.UserName).Select(show).ToList() : null,
				Average = request.IncludeAverage == true && bookRatings.Count > 0 ? bookRatings.Values.Average(r => r.Value) : (double?)null,
				Count = bookRatings.Count
			});
		}

		#endregion
	}
}
