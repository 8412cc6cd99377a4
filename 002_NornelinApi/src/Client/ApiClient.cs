/*
 * Wraps an HTTP JSON API for accounts, books, categories, bookmarks and positions ("additions")
 * and ratings, and runs a two-way synchronization between a local storage and the server. Every
 * call goes through PostAsync (or a GET for account info), which serializes the request, sends it
 * with a fresh HttpClient, and deserializes the reply through ReadResponseAsync. The bearer token
 * obtained by TryAuthorizeAsync is the shared state: most public methods call EnsureAuthorized
 * first and throw until a token is held. SynchronizeAsync first pushes dirty local categories,
 * then dirty books and their additions, saves, and then pulls server changes made since the last
 * synchronization time and saves again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Client.Synchorinization;
using Nornelin.Api.Data.Models;
using Newtonsoft.Json;

namespace Nornelin.Api.Client
{
	/// <summary>
	/// One instance holds one host, one device description and at most one token; requests run one
	/// after another inside SynchronizeAsync, but nothing here guards concurrent use of the same
	/// instance.
	/// </summary>
	public class ApiClient
	{
		/// <summary>
		/// Absolute base address; relative paths such as "api/books" carry no leading slash and are
		/// appended to it with no separator.
		/// </summary>
		private readonly string _hostUrl;
		/// <summary>
		/// Device description sent with each token request.
		/// </summary>
		private readonly ApiDevice _device;
		/// <summary>
		/// Bearer token; null until TryAuthorizeAsync succeeds, and IsAuthorized is derived from
		/// it.
		/// </summary>
		private string _token;
		/// <summary>
		/// API version string written into every request body sent through PostAsync.
		/// </summary>
		private readonly string _apiVersion;

		/// <summary>
		/// Timeout for plain JSON requests.
		/// </summary>
		private static readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(120);
		/// <summary>
		/// Longer timeout used only when a file is attached and the body is multipart.
		/// </summary>
		private static readonly TimeSpan _multipartTimeout = TimeSpan.FromSeconds(1200);

		#region Public members

		/// <summary>
		/// Попытка задать экземпляр хоста: адрес сервера Api, с которым будем взаимодействовать по http.
		/// </summary>
		/// <param name="hostUrl">Хост-адрес Api: абсолютный путь без хвостового слэша.</param>
		/// <param name="device">Описание устройства.</param>
		/// <param name="apiVersion">Версию Api.</param>
		internal ApiClient(string hostUrl, ApiDevice device, string apiVersion) : this(hostUrl, device) { _apiVersion = apiVersion; }

		/// <summary>
		/// Попытка задать экземпляр хоста: адрес сервера Api, с которым будем взаимодействовать по http.
		/// </summary>
		/// <param name="hostUrl">Хост-адрес Api: абсолютный путь без хвостового слэша.</param>
		/// <param name="device">Описание устройства.</param>
		public ApiClient(string hostUrl, ApiDevice device)
		{
			// Null checks come before the URI check so a missing host reports
			// ArgumentNullException rather than out of range.
			if (hostUrl == null) throw new ArgumentNullException(nameof(hostUrl));
			if (device == null) throw new ArgumentNullException(nameof(device));
			// Only absolute URIs are accepted, because request URLs are built by plain string
			// concatenation onto this value.
			if (!Uri.IsWellFormedUriString(hostUrl, UriKind.Absolute)) throw new ArgumentOutOfRangeException(nameof(hostUrl));

			_hostUrl = hostUrl;
			_device = device;
			// Default API version when the internal constructor does not override it; the internal
			// overload runs this constructor first and then replaces the value.
			_apiVersion = "0.7.3.0";
		}

		/// <summary>
		/// Зарегистрироваться.
		/// </summary>
		public async Task<RegistrationResponse> RegisterAsync(RegistrationRequest request, CancellationToken cancellationToken)
		{
			// Registration needs no token, so it uses the PostAsync overload that sends no
			// Authorization header.
			if (request == null) throw new ArgumentNullException(nameof(request));

			var response = await PostAsync<RegistrationRequest, RegistrationResponse>("api/account/register", request, cancellationToken);

			return response;
		}

		/// <summary>
		/// Авторизоваться.
		/// </summary>
		public async Task<bool> TryAuthorizeAsync(string userName, string password, TimeSpan? expiration, CancellationToken cancellationToken)
		{
			// Null and empty strings are both rejected before any network call is made.
			if (string.IsNullOrEmpty(userName)) throw new ArgumentOutOfRangeException(nameof(userName));
			if (string.IsNullOrEmpty(password)) throw new ArgumentOutOfRangeException(nameof(password));

			// The expiration span is turned into an absolute UTC moment: a span of one hour
			// requested at 12:00 UTC gives ExpirationUtc 13:00 UTC; a null span sends null.
			var request = new TokenRequest
			{
				UserName = userName,
				Password = password,
				ExpirationUtc = expiration == null ? (DateTimeOffset?)null : DateTimeOffset.UtcNow.Add(expiration.Value),
				Device = _device
			};

			// Sent without a token, since this call is what obtains one.
			var response = await PostAsync<TokenRequest, TokenResponse>("api/account/token", request, cancellationToken);

			// A null token means the server refused the credentials; the method returns false and
			// leaves any earlier token in place.
			if (response.Token == null)
				return false;

			// Storing the token is what makes IsAuthorized true and unlocks every method that
			// calls EnsureAuthorized.
			_token = response.Token;
			return true;
		}

		/// <summary>
		/// Флаг, показывающий авторизован ли клиент.
		/// </summary>
		public bool IsAuthorized => _token != null;

		/// <summary>
		/// Exposes the raw token to other code in the same assembly.
		/// </summary>
		internal string Token => _token;

		/// <summary>
		/// Получить информацию об аккаунте.
		/// </summary>
		public async Task<AccountInfoResponse> GetAccountInfoAsync(CancellationToken cancellationToken)
		{
			// Throws InvalidOperationException before any request is made when no token is held.
			EnsureAuthorized();

			// Unlike the other calls this one is a GET, so no request body and no ApiVersion are
			// sent; the client is disposed when the method returns.
			using (var httpClient = new HttpClient { Timeout = _defaultTimeout })
			{
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);

				var httpResponse = await httpClient.GetAsync($"{_hostUrl}{"api/account/info"}", cancellationToken);
				// A non-200 status throws inside ReadResponseAsync; otherwise the body is
				// deserialized into the response type.
				return await ReadResponseAsync<AccountInfoResponse>(httpResponse);
			}
		}

		/// <summary>
		/// Добавить книгу.
		/// </summary>
		public Task<AddBookResponse> AddBookAsync(AddBookRequest request, CancellationToken cancellationToken)
		{
			// Each book, addition and category method below follows the same pattern: reject a
			// null request, require a token, then POST to its own path with the bearer token.
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			return PostAsync<AddBookRequest, AddBookResponse>("api/book/add", request, _token, cancellationToken);
		}

		/// <summary>
		/// Edits an existing book on the server; used by SynchronizeAsync for dirty books that are
		/// neither new nor deleted.
		/// </summary>
		public Task<EditBookResponse> EditBookAsync(EditBookRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			return PostAsync<EditBookRequest, EditBookResponse>("api/book/edit", request, _token, cancellationToken);
		}

		/// <summary>
		/// Fetches several books in one request.
		/// </summary>
		public Task<BulkGetBookResponse> BulkGetBookAsync(BulkGetBookRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			return PostAsync<BulkGetBookRequest, BulkGetBookResponse>("api/book/bulkget", request, _token, cancellationToken);
		}

		/// <summary>
		/// Fetches a single book; SynchronizeAsync uses it to adopt the server copy when adding a
		/// book reports that it already exists.
		/// </summary>
		public Task<GetBookResponse> GetBookAsync(GetBookRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			return PostAsync<GetBookRequest, GetBookResponse>($"api/book/get", request, _token, cancellationToken);
		}

		/// <summary>
		/// Queries books; SynchronizeAsync passes ModifiedSinceUtc to pull only changes made after
		/// the last synchronization.
		/// </summary>
		public Task<QueryBookResponse> QueryBookAsync(QueryBookRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			return PostAsync<QueryBookRequest, QueryBookResponse>("api/books", request, _token, cancellationToken);
		}

		/// <summary>
		/// Deletes a book; the request carries the local version and local modification time.
		/// </summary>
		public Task<DeleteBookResponse> DeleteBookAsync(DeleteBookRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			return PostAsync<DeleteBookRequest, DeleteBookResponse>("api/book/delete", request, _token, cancellationToken);
		}

		/// <summary>
		/// Сохранить дополнения книги: закладки и позицию.
		/// </summary>
		public Task<PutAdditionResponse> PutAdditionAsync(PutAdditionRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			// Sends new and changed bookmarks and the position of one book in a single request.
			return PostAsync<PutAdditionRequest, PutAdditionResponse>("api/additions/put", request, _token, cancellationToken);
		}

		/// <summary>
		/// Удалить дополнения книги.
		/// </summary>
		public Task<DeleteAdditionResponse> DeleteAdditionAsync(DeleteAdditionRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			// Sends deletions of bookmarks and position of one book.
			return PostAsync<DeleteAdditionRequest, DeleteAdditionResponse>("api/additions/delete", request, _token, cancellationToken);
		}

		public Task<AddCategoryResponse> AddCategoryAsync(AddCategoryRequest request, CancellationToken cancellationToken)
		{
			// Category methods mirror the book methods and are driven by the category pass of
			// SynchronizeAsync.
			if (request == null) throw new ArgumentNullException("request");
			EnsureAuthorized();

			return PostAsync<AddCategoryRequest, AddCategoryResponse>("api/category/add", request, _token, cancellationToken);
		}

		public Task<EditCategoryResponse> EditCategoryAsync(EditCategoryRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException("request");
			EnsureAuthorized();

			return PostAsync<EditCategoryRequest, EditCategoryResponse>("api/category/edit", request, _token, cancellationToken);
		}

		/// <summary>
		/// Queries categories, used with ModifiedSinceUtc during the pull phase of synchronization.
		/// </summary>
		public Task<QueryCategoryResponse> QueryCategoryAsync(QueryCategoryRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException("request");
			EnsureAuthorized();

			return PostAsync<QueryCategoryRequest, QueryCategoryResponse>("api/categories", request, _token, cancellationToken);
		}

		public Task<DeleteCategoryResponse> DeleteCategoryAsync(DeleteCategoryRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException("request");
			EnsureAuthorized();

			return PostAsync<DeleteCategoryRequest, DeleteCategoryResponse>("api/category/delete", request, _token, cancellationToken);
		}

		/// <summary>
		/// Builds the upload address for one book; the token travels in the query string, escaped
		/// with Uri.EscapeDataString, rather than in a header.
		/// </summary>
		internal string GetUpladBookUrl(Guid bookId)
		{
			// Throws if _token is null, since EscapeDataString rejects null; callers reach this
			// only after EnsureAuthorized.
			return $"{_hostUrl}{"api/book/upload"}?bookId={bookId}&token={Uri.EscapeDataString(_token)}";
		}

		/// <summary>
		/// Синхронизировать базу.
		/// </summary>
		public async Task<SynchronizationResult> SynchronizeAsync(ApiSynchronizationContext context, CancellationToken cancellationToken)
		{
			// The context supplies the local storage, an optional upload-confirmation callback and
			// the background uploader used below.
			if (context == null) throw new ArgumentNullException(nameof(context));
			EnsureAuthorized();

			// Errors are collected rather than thrown, so one failing model does not stop the
			// rest; exceptions from HTTP failures still propagate.
			var result = new SynchronizationResult();
			// Created lazily and stay null when no model of that kind changed; they are reused for
			// the pull phase after being reset.
			List<ILocalModel> addedModels = null, removedModels = null, updatedModels = null;

			List<SynchronizationError> errors = null;
			// Creates the error list on the first error and attaches it to the result, so
			// result.Errors stays unset when everything succeeds.
			Action<SynchronizationError> addError = e =>
			{
				if (errors == null)
				{
					errors = new List<SynchronizationError>();
					result.Errors = errors;
				}

				errors.Add(e);
			};

			//загрузить все категории
			var allCategories = context.Storage.GetCategories();
			// ToDictionary throws ArgumentException if the storage returns two categories with the
			// same Id.
			var allCategoriesDict = allCategories.ToDictionary(i => i.Id);

			//загрузить все книги
			var allBooks = context.Storage.GetBooks();

			//проверить, что все пользовательские категории книг есть в базе
			foreach (var storedBook in allBooks)
			{
				// Books without categories have nothing to check.
				if (storedBook.Categories == null) continue;

				// Only custom categories are checked against local storage; other category types
				// are not expected to exist there.
				foreach (var categoryDescriptor in storedBook.Categories.Where(i => i.Type == ApiCategoryType.Custom))
				{
					// Missing or empty ids are reported and not looked up, because Id.Value would
					// throw on null.
					if (categoryDescriptor.Id == null || categoryDescriptor.Id == Guid.Empty)
					{
						addError(new SynchronizationError { Model = storedBook, ErrorType = SynchronizationErrorType.LocalStorageConsistencyError, ErrorMessage = "Local book contains invalid category: category type is \"Custom\" but Id is null or empty." });
						continue;
					}

					// A custom category missing from storage is reported but does not stop the
					// book from being synchronized.
					if (!allCategoriesDict.ContainsKey(categoryDescriptor.Id.Value))
						addError(new SynchronizationError { Model = storedBook, ErrorType = SynchronizationErrorType.LocalStorageConsistencyError, ErrorMessage = $"Local book contains category #{categoryDescriptor.Id.Value} that is not exists in local storage." });
				}
			}

			//обработать локальные категории
			var dirtyCategories = allCategories.Dirty().ToList();
			// Each dirty category takes exactly one path: empty id is rejected, then new is added,
			// then deleted is removed, otherwise it is edited. Because IsNew is tested first, a
			// new category that is also deleted is sent as an add.
			foreach (var category in dirtyCategories)
			{
				// An empty id cannot be sent to the server, so the category is reported and left
				// dirty.
				if (category.Id == Guid.Empty)
				{
					addError(new SynchronizationError { Model = category, ErrorType = SynchronizationErrorType.LocalStorageConsistencyError, ErrorMessage = $"Local category has empty Id." });
					continue;
				}

				if (category.IsNew())
				{
					var addRequest = category.ToAddRequest();

					// Requests are awaited one at a time, so categories are pushed in storage
					// order.
					var addResponse = await AddCategoryAsync(addRequest, cancellationToken);
					if (!addResponse.Success)
					{
						// A null error type and InvalidRequest share one generic message; other
						// error types get a specific message below.
						if (addResponse.ErrorType == null || addResponse.ErrorType == AddingCategoryErrorType.InvalidRequest)
							addError(new SynchronizationError
							{
								Model = category,
								ErrorType = SynchronizationErrorType.ApiError,
								ErrorMessage = $"Falied to add new category #{category.Id}.",
								ApiValidationErrors = addResponse.ValidationErrors
							});
						else
						{
							switch (addResponse.ErrorType.Value)
							{
								case AddingCategoryErrorType.AlreadyExists:
									addError(new SynchronizationError
									{
										Model = category,
										ErrorType = SynchronizationErrorType.ApiError,
										ErrorMessage = $"Falied to add new category #{category.Id}: category is already exist.",
										ApiValidationErrors = addResponse.ValidationErrors
									});
									break;

								default:
									addError(new SynchronizationError
									{
										Model = category,
										ErrorType = SynchronizationErrorType.ApiError,
										ErrorMessage = $"Falied to add new category #{category.Id}: unexpected server error type \"{addResponse.ErrorType.Value}\".",
										ApiValidationErrors = addResponse.ValidationErrors
									});
									break;
							}
						}
					}
					else
					{
						// On success the server version is adopted, and both creation and
						// modification times take the server modification stamp.
						category.Version = addResponse.Version.Version;
						category.CreatedUtc = addResponse.Version.ModifiedUtc;
						category.ModifiedUtc = addResponse.Version.ModifiedUtc;
						// Clearing the dirty flag keeps the next synchronization from sending this
						// category again; on failure it stays dirty and will be retried.
						category.IsDirty = false;
						(addedModels ?? (addedModels = new List<ILocalModel>())).Add(category);
					}

					continue;
				}

				if (category.IsDeleted)
				{
					// The local version and local modification time let the server compare the
					// deletion with its current copy.
					var deleteRequest = new DeleteCategoryRequest
					{
						Id = category.Id,
						Version = new LocalVersion
						{
							LocalModifiedUtc = category.LocalModifiedUtc(),
							Version = category.Version()
						}
					};

					var deleteResponse = await DeleteCategoryAsync(deleteRequest, cancellationToken);
					if (!deleteResponse.Success)
					{
						// The delete failure is recorded without a Model, so it is not tied to the
						// category in the result.
						addError(new SynchronizationError
						{
							ErrorType = SynchronizationErrorType.ApiError,
							ErrorMessage = $"Failed to delete category #{category.Id}.",
							ApiValidationErrors = deleteResponse.ValidationErrors
						});
					}
					else
					{
						// A successful delete still returns a version, which is stored so later
						// pulls can compare against it.
						category.Version = deleteResponse.Version.Version;
						category.ModifiedUtc = deleteResponse.Version.ModifiedUtc;
						category.IsDirty = false;
						(removedModels ?? (removedModels = new List<ILocalModel>())).Add(category);
					}

					continue;
				}

				// Remaining dirty categories are existing ones with local changes.
				var editRequest = category.ToEditRequest();
				var editResponse = await EditCategoryAsync(editRequest, cancellationToken);
				if (!editResponse.Success)
				{
					// Same split as for adds: null or InvalidRequest gives a generic error, other
					// types are reported by name.
					if (editResponse.ErrorType == null || editResponse.ErrorType == EditingCategoryErrorType.InvalidRequest)
					{
						addError(new SynchronizationError
						{
							Model = category,
							ErrorType = SynchronizationErrorType.ApiError,
							ErrorMessage = $"Falied to edit category #{category.Id}.",
							ApiValidationErrors = editResponse.ValidationErrors
						});
					}
					else
					{
						switch (editResponse.ErrorType.Value)
						{
							case EditingCategoryErrorType.NotExists:
								addError(new SynchronizationError
								{
									Model = category,
									ErrorType = SynchronizationErrorType.ApiError,
									ErrorMessage = $"Falied to edit category #{category.Id}: category is not exist.",
									ApiValidationErrors = editResponse.ValidationErrors
								});
								break;

							default:
								addError(new SynchronizationError
								{
									Model = category,
									ErrorType = SynchronizationErrorType.ApiError,
									ErrorMessage = $"Falied to edit category #{category.Id}: unexpected server error type \"{editResponse.ErrorType.Value}\".",
									ApiValidationErrors = editResponse.ValidationErrors
								});
								break;
						}
					}
				}
				else
				{
					// The category stays dirty on failure and is counted as updated only on
					// success.
					category.Version = editResponse.Version.Version;
					category.ModifiedUtc = editResponse.Version.ModifiedUtc;
					category.IsDirty = false;
					(updatedModels ?? (updatedModels = new List<ILocalModel>())).Add(category);
				}
			}

			//синхронизируем книги
			var allBooksDict = allBooks.ToDictionary(i => i.Id);
			// Dirty items carry a book id and optionally the book itself, its bookmarks and
			// position; New() keeps those whose book has not reached the server yet.
			var dirtyBooks = allBooks.Dirty().ToList();
			var newBooks = dirtyBooks.New().ToList();
			// The confirmation callback runs once with every new book before any is sent; the loop
			// below skips new books whose upload was not confirmed.
			if (newBooks.Count > 0 && context.UploadConfirmHandler != null)
				await context.UploadConfirmHandler(newBooks, cancellationToken);

			foreach (var localDirtyBook in dirtyBooks)
			{
				// An empty book id is reported and the whole item skipped, including its
				// additions.
				if (localDirtyBook.BookId == Guid.Empty)
				{
					addError(new SynchronizationError { Model = localDirtyBook.Book, ErrorType = SynchronizationErrorType.LocalStorageConsistencyError, ErrorMessage = "Local book has empty Id." });
					continue;
				}

				// An item with nothing to send is reported and skipped.
				if (localDirtyBook.IsEmpty)
				{
					addError(new SynchronizationError { ErrorType = SynchronizationErrorType.LocalStorageConsistencyError, ErrorMessage = "Local book is empty." });
					continue;
				}

				// A new book must come with its book data, because the add request is built from
				// it.
				var isNewBook = localDirtyBook.IsNewBook;
				var hasBook = localDirtyBook.HasBook;
				if (isNewBook && !hasBook)
				{
					addError(new SynchronizationError { ErrorType = SynchronizationErrorType.LocalStorageConsistencyError, ErrorMessage = "Local book is new but do not have book info." });
					continue;
				}

				// When only additions changed, this block is skipped and the item goes straight to
				// the additions step.
				if (hasBook)
				{
					var book = localDirtyBook.Book;
					if (isNewBook)
					{
						//новая книга добавляется только после подтверждения загрузки
						if (!localDirtyBook.UploadConfirmed) continue;

						// The add request is built only after upload confirmation, checked just
						// above.
						var addRequest = book.ToAddRequest();
						var addResponse = await AddBookAsync(addRequest, cancellationToken);
						if (!addResponse.Success)
						{
							// Generic failures leave the book dirty and skip it; the specific
							// error types below each decide whether to retry, repair or disable
							// synchronization.
							if (addResponse.ErrorType == null || addResponse.ErrorType == AddingBookErrorType.InvalidRequest)
							{
								addError(new SynchronizationError
								{
									Model = book,
									ErrorType = SynchronizationErrorType.ApiError,
									ErrorMessage = $"Falied to add new book #{book.Id}.",
									ApiValidationErrors = addResponse.ValidationErrors
								});
								continue;
							}

							switch (addResponse.ErrorType.Value)
							{
								case AddingBookErrorType.NotUploaded:
									// The server has no file for this book yet: the book is handed
									// to the background uploader with an upload URL, and it stays
									// dirty so a later synchronization retries the add.
									await context.BackgroundUploader.RequestUploadAsync(book, GetUpladBookUrl(book.Id), cancellationToken);
									continue;

								case AddingBookErrorType.AlreadyExists:
									// The book already exists on the server, so the local copy is
									// repaired from the server copy instead of being added again.
									var localBookResponse = await GetBookAsync(new GetBookRequest { BookId = book.Id }, cancellationToken);
									if (!localBookResponse.Success)
									{
										addError(new SynchronizationError
										{
											Model = book,
											ErrorType = SynchronizationErrorType.ApiError,
											ErrorMessage = $"Failed to get existed book #{book.Id} when trying to repair local storage.",
											ApiValidationErrors = localBookResponse.ValidationErrors
										});
									}
									else
									{
										var localBook = localBookResponse.Book;
										// A successful reply with no book means the server
										// contradicts its own AlreadyExists answer.
										if (localBook == null)
										{
											addError(new SynchronizationError
											{
												Model = book,
												ErrorType = SynchronizationErrorType.ApiConsistencyError,
												ErrorMessage = $"Book #{book.Id} not found on server when trying to repair local storage."
											});
											continue;
										}

										// Adopting the server download URL, version and times and
										// clearing the dirty flag makes the local record match the
										// server without another add.
										book.DownloadUrl = localBook.DownloadUrl;
										book.Version = localBook.Version;
										book.CreatedUtc = localBook.CreatedUtc;
										book.ModifiedUtc = localBook.ModifiedUtc;
										book.IsDirty = false;

										// The repair is still reported, as a local storage
										// consistency error, so the caller learns that the local
										// state was out of date.
										addError(new SynchronizationError
										{
											Model = book,
											ErrorType = SynchronizationErrorType.LocalStorageConsistencyError,
											ErrorMessage = $"New book #{book.Id} is already exists on server. Local storage has been fixed."
										});
									}

									continue;

								case AddingBookErrorType.QuotaExceeded:
									// Quota errors leave the book dirty and skip it.
									addError(new SynchronizationError
									{
										Model = book,
										ErrorType = SynchronizationErrorType.ApiError,
										ErrorMessage = $"Falied to add new book #{book.Id}: book quota exceeded.",
										ApiValidationErrors = addResponse.ValidationErrors
									});
									continue;

								case AddingBookErrorType.SynchronizableQuotaExceeded:
									// The book exceeds the quota of synchronizable books: the
									// error is recorded and synchronization is turned off for the
									// book.
									addError(new SynchronizationError
									{
										Model = book,
										ErrorType = SynchronizationErrorType.SynchronizableBookQuotaExceeded,
										ErrorMessage = $"Error when adding new book #{book.Id}: synchronizable book quota exceeded.",
										ApiValidationErrors = addResponse.ValidationErrors
									});
									book.SynchronizationEnabled = false;
									// This case breaks out of the switch instead of continuing the
									// loop, so execution proceeds to applying the add response
									// below.
									break;

								default:
									addError(new SynchronizationError
									{
										Model = book,
										ErrorType = SynchronizationErrorType.ApiError,
										ErrorMessage = $"Falied to add new book #{book.Id}: unexpected server error type \"{addResponse.ErrorType.Value}\".",
										ApiValidationErrors = addResponse.ValidationErrors
									});
									continue;
							}
						}

						//обработать результат добавления
						book.DownloadUrl = addResponse.DownloadUrl;
						// CreatedUtc and ModifiedUtc both take the server modification stamp, as
						// for categories.
						book.Version = addResponse.Version.Version;
						book.CreatedUtc = addResponse.Version.ModifiedUtc;
						book.ModifiedUtc = addResponse.Version.ModifiedUtc;
						book.IsDirty = false;

						// Bookmark and position versions are updated only for books that keep
						// synchronization enabled.
						if (book.SynchronizationEnabled)
						{
							if (book.Bookmarks != null && book.Bookmarks.Count > 0)
							{
								// A bookmark deleted before the book's first sync is not sent; it is left
								// deleted, not dirty, with nothing to delete on the server.
								var liveBookmarksCount = book.Bookmarks.Count(i => !i.IsDeleted);
								foreach (var deletedBookmark in book.Bookmarks.Where(i => i.IsDeleted))
									deletedBookmark.IsDirty = false;
								// The server is expected to echo one descriptor per live bookmark:
								// with three local bookmarks of which one is deleted, two
								// descriptors are expected. A mismatch is reported but matching
								// descriptors are still applied.
								if (addResponse.Bookmarks == null || addResponse.Bookmarks.Count != liveBookmarksCount)
								{
									addError(new SynchronizationError
									{
										Model = book,
										ErrorType = SynchronizationErrorType.ApiConsistencyError,
										ErrorMessage = $"Unexpected server result when adding new book #{book.Id}: bookmarks count doesn't match (server={addResponse.Bookmarks?.Count.ToString() ?? "[null]"}, local={liveBookmarksCount})."
									});
								}

								if (addResponse.Bookmarks != null && addResponse.Bookmarks.Count > 0)
								{
									// Keyed by bookmark id so each server descriptor can find its
									// local bookmark; duplicate local ids would make ToDictionary
									// throw.
									var localBookmarksById = localDirtyBook.Bookmarks.ToDictionary(i => i.Id);

									foreach (var serverBookmarkDescriptor in addResponse.Bookmarks)
									{
										ILocalBookmark localBookmark;
										// A descriptor for an unknown bookmark is reported and the
										// rest are still processed.
										if (!localBookmarksById.TryGetValue(serverBookmarkDescriptor.Id, out localBookmark))
										{
											addError(new SynchronizationError
											{
												Model = book,
												ErrorType = SynchronizationErrorType.ApiConsistencyError,
												ErrorMessage = $"Unexpected server result when adding new book #{book.Id}: bookmark #{serverBookmarkDescriptor.Id} from server doesn't exist locally."
											});
											continue;
										}

										// Server version and time are adopted and the bookmark is
										// no longer dirty; CreatedUtc is filled only when it was
										// never set.
										localBookmark.Version = serverBookmarkDescriptor.Version;
										localBookmark.ModifiedUtc = serverBookmarkDescriptor.ModifiedUtc;
										localBookmark.IsDirty = false;
										if (localBookmark.CreatedUtc == null)
											localBookmark.CreatedUtc = serverBookmarkDescriptor.ModifiedUtc;
									}
								}
							}

							// A local position must come back from the server; if it does not, it
							// is reported and left dirty.
							if (book.Position != null)
							{
								if (addResponse.Position == null)
								{
									addError(new SynchronizationError
									{
										Model = book,
										ErrorType = SynchronizationErrorType.ApiConsistencyError,
										ErrorMessage = $"Unexpected server result when adding new book #{book.Id}: position exists locally but not returned from server."
									});
								}
								else
								{
									// Same adoption as for bookmarks: version, modification time,
									// dirty flag, and creation time only if unset.
									book.Position.Version = addResponse.Position.Version;
									book.Position.ModifiedUtc = addResponse.Position.ModifiedUtc;
									book.Position.IsDirty = false;
									if (book.Position.CreatedUtc == null)
										book.Position.CreatedUtc = addResponse.Position.ModifiedUtc;
								}
							}
						}

						(addedModels ?? (addedModels = new List<ILocalModel>())).Add(book);
					}
					else if (book.IsDeleted)
					{
						// Deleting a book sends its local version, as category deletion does.
						var deleteRequest = new DeleteBookRequest
						{
							BookId = book.Id,
							Version = new LocalVersion
							{
								LocalModifiedUtc = book.LocalModifiedUtc(),
								Version = book.Version()
							}
						};

						// On failure the book stays dirty and the error carries no Model.
						var deleteResponse = await DeleteBookAsync(deleteRequest, cancellationToken);
						if (!deleteResponse.Success)
						{
							addError(new SynchronizationError
							{
								ErrorType = SynchronizationErrorType.ApiError,
								ErrorMessage = $"Failed to delete book #{book.Id}.",
								ApiValidationErrors = deleteResponse.ValidationErrors
							});
						}
						else
						{
							book.Version = deleteResponse.Version.Version;
							book.ModifiedUtc = deleteResponse.Version.ModifiedUtc;
							book.IsDirty = false;
							(removedModels ?? (removedModels = new List<ILocalModel>())).Add(book);
						}
					}
					else
					{
						// Remaining cases are existing, not deleted books with local changes.
						var editRequest = book.ToEditRequest();
						var editResponse = await EditBookAsync(editRequest, cancellationToken);
						if (!editResponse.Success)
						{
							// Null error type or InvalidRequest gives a generic message.
							if (editResponse.ErrorType == null || editResponse.ErrorType == EditingBookErrorType.InvalidRequest)
								addError(new SynchronizationError
								{
									Model = book,
									ErrorType = SynchronizationErrorType.ApiError,
									ErrorMessage = $"Falied to edit book #{book.Id}.",
									ApiValidationErrors = editResponse.ValidationErrors
								});
							else
							{
								switch (editResponse.ErrorType.Value)
								{
									case EditingBookErrorType.NotExists:
										// A book missing on the server skips the rest of this
										// item, including its additions.
										addError(new SynchronizationError
										{
											Model = book,
											ErrorType = SynchronizationErrorType.ApiError,
											ErrorMessage = $"Falied to edit book #{book.Id}: book is not exist.",
											ApiValidationErrors = editResponse.ValidationErrors
										});
										continue;

									case EditingBookErrorType.SynchronizableQuotaExceeded:
										// Over the synchronizable quota: synchronization is
										// disabled for the book and the loop goes on to the
										// additions step, where a disabled book is skipped.
										addError(new SynchronizationError
										{
											Model = book,
											ErrorType = SynchronizationErrorType.SynchronizableBookQuotaExceeded,
											ErrorMessage = $"Error when editing new book #{book.Id}: synchronizable book quota exceeded.",
											ApiValidationErrors = editResponse.ValidationErrors
										});
										book.SynchronizationEnabled = false;
										break;

									default:
										addError(new SynchronizationError
										{
											Model = book,
											ErrorType = SynchronizationErrorType.ApiError,
											ErrorMessage = $"Falied to edit book #{book.Id}: unexpected server error type \"{editResponse.ErrorType.Value}\".",
											ApiValidationErrors = editResponse.ValidationErrors
										});
										// Unknown error types are reported and the item still
										// proceeds to the additions step.
										break;
								}
							}
						}
						else
						{
							// Server version and modification time are adopted; the book is
							// counted as updated only on success.
							book.Version = editResponse.Version.Version;
							book.ModifiedUtc = editResponse.Version.ModifiedUtc;
							book.IsDirty = false;
							(updatedModels ?? (updatedModels = new List<ILocalModel>())).Add(book);
						}
					}
				}

				//синхронизировать добавления: только для уже существующих книг
				if (isNewBook || !localDirtyBook.HasAdditions) continue;

				//берем из списка книг полные данные - мы не можем полагаться на то, что книги передаются с полями
				ILocalBook synchronizedBook;
				// Additions are sent only for books already on the server; the full book record is
				// taken from allBooksDict, and a dirty item whose id is not there throws
				// InvalidOperationException.
				if (!allBooksDict.TryGetValue(localDirtyBook.BookId, out synchronizedBook))
					throw new InvalidOperationException();
				// Books with synchronization turned off, including ones just disabled by a quota
				// error, keep their additions local.
				if (!synchronizedBook.SynchronizationEnabled) continue;

				// A null request means there is nothing to put; the same holds for the delete
				// request below.
				var putRequest = localDirtyBook.ToPutAdditionRequest();

				// Null when the item has no bookmarks; processResult treats a null dictionary with
				// returned bookmark descriptors as an inconsistency.
				Dictionary<Guid, ILocalBookmark> localBookmarkDict = localDirtyBook.HasBookmarks ? localDirtyBook.Bookmarks.ToDictionary(i => i.Id) : null;
				// Applies one group of server descriptors to the local bookmarks and position of
				// this book. The operation name only labels error messages.
				Action<string, IReadOnlyCollection<AdditionDescriptor>> processResult = (operationName, descriptors) =>
				{
					// Requests here concern one book, so exactly one descriptor is expected; zero
					// or several stop processing this group.
					if (descriptors.Count != 1)
					{
						addError(new SynchronizationError
						{
							ErrorType = SynchronizationErrorType.ApiConsistencyError,
							ErrorMessage = $"Unexpected server result when put additions of book #{localDirtyBook.BookId} in category \"{operationName}\": put operation returned results for more for than 1 book."
						});
						return;
					}

					var descriptor = descriptors.First();
					// A descriptor for a different book is reported and not applied.
					if (descriptor.BookId != localDirtyBook.BookId)
					{
						addError(new SynchronizationError
						{
							ErrorType = SynchronizationErrorType.ApiConsistencyError,
							ErrorMessage = $"Unexpected server result when put additions of book #{localDirtyBook.BookId} in category \"{operationName}\": put operation returned results for book #{descriptor.BookId}."
						});
						return;
					}

					// An empty or null bookmark list from the server is allowed and simply
					// skipped.
					if (descriptor.Bookmarks != null && descriptor.Bookmarks.Count > 0)
					{
						if (localBookmarkDict == null)
						{
							addError(new SynchronizationError
							{
								ErrorType = SynchronizationErrorType.ApiConsistencyError,
								ErrorMessage = $"Unexpected server result when put additions of book #{localDirtyBook.BookId} in category \"{operationName}\": server returned bookmark descriptors but local collection is empty."
							});
							return;
						}

						foreach (var serverBookmarkDescriptor in descriptor.Bookmarks)
						{
							ILocalBookmark localBookmark;
							// Unknown bookmark ids are reported and the remaining descriptors are
							// still applied.
							if (!localBookmarkDict.TryGetValue(serverBookmarkDescriptor.Id, out localBookmark))
							{
								addError(new SynchronizationError
								{
									ErrorType = SynchronizationErrorType.ApiConsistencyError,
									ErrorMessage = $"Unexpected server result when put additions of book #{localDirtyBook.BookId} in category \"{operationName}\": server returned descriptor bookmark #{serverBookmarkDescriptor.Id} that is not exist locally."
								});
								continue;
							}

							// Version and time come from the server and the dirty flag is cleared;
							// CreatedUtc is set only the first time.
							localBookmark.Version = serverBookmarkDescriptor.Version;
							localBookmark.ModifiedUtc = serverBookmarkDescriptor.ModifiedUtc;
							localBookmark.IsDirty = false;
							if (localBookmark.CreatedUtc == null)
								localBookmark.CreatedUtc = serverBookmarkDescriptor.ModifiedUtc;
						}
					}

					// A position descriptor requires a local position to update.
					if (descriptor.Position != null)
					{
						if (localDirtyBook.Position == null)
						{
							addError(new SynchronizationError
							{
								ErrorType = SynchronizationErrorType.ApiConsistencyError,
								ErrorMessage = $"Unexpected server result when put additions of book #{localDirtyBook.BookId} in category \"{operationName}\": server returned descriptor for position though is not exist locally."
							});
							return;
						}

						// Same adoption as for bookmarks.
						localDirtyBook.Position.Version = descriptor.Position.Version;
						localDirtyBook.Position.ModifiedUtc = descriptor.Position.ModifiedUtc;
						localDirtyBook.Position.IsDirty = false;
						if (localDirtyBook.Position.CreatedUtc == null)
							localDirtyBook.Position.CreatedUtc = descriptor.Position.ModifiedUtc;
					}
				};

				if (putRequest != null)
				{
					// Put happens before delete for the same book, so added and updated additions
					// are settled first.
					var putResponse = await PutAdditionAsync(putRequest, cancellationToken);
					if (!putResponse.Success)
					{
						addError(new SynchronizationError
						{
							ErrorType = SynchronizationErrorType.ApiError,
							ErrorMessage = $"Failed to put additions for book #{localDirtyBook.BookId}.",
							ApiValidationErrors = putResponse.ValidationErrors
						});
					}
					else
					{
						// Added and updated groups are applied separately, each with its own
						// label.
						if (putResponse.AddedAdditions != null && putResponse.AddedAdditions.Count > 0)
							processResult("Added additions", putResponse.AddedAdditions);
						if (putResponse.UpdatedAdditions != null && putResponse.UpdatedAdditions.Count > 0)
							processResult("Updated additions", putResponse.UpdatedAdditions);
					}
				}

				var deleteAdditionRequest = localDirtyBook.ToDeleteAdditionRequest();
				if (deleteAdditionRequest != null)
				{
					// A delete that fails leaves the additions dirty for a later attempt.
					var deleteAdditionResponse = await DeleteAdditionAsync(deleteAdditionRequest, cancellationToken);
					if (!deleteAdditionResponse.Success)
					{
						addError(new SynchronizationError
						{
							ErrorType = SynchronizationErrorType.ApiError,
							ErrorMessage = $"Failed to delete additions for book #{localDirtyBook.BookId}.",
							ApiValidationErrors = deleteAdditionResponse.ValidationErrors
						});
					}
					else if (deleteAdditionResponse.Additions == null || deleteAdditionResponse.Additions.Count == 0)
					{
						// A successful delete must return descriptors; without them the local
						// versions cannot be updated.
						addError(new SynchronizationError
						{
							ErrorType = SynchronizationErrorType.ApiConsistencyError,
							ErrorMessage = $"Unexpected server result when deleting additions of book #{localDirtyBook.BookId}: result is successfull but server does't resurn descriptors."
						});
					}
					else
					{
						processResult("Deleted additions", deleteAdditionResponse.Additions);
					}
				}
			}

			// Pushed changes are saved only when something was dirty; null is passed in place of a
			// new synchronization time, since the pull has not run yet.
			if (dirtyBooks.Count > 0 || dirtyCategories.Count > 0)
				await context.Storage.SaveChangesAsync(cancellationToken, null);

			// The push phase outcome is recorded before the pull phase starts, so it survives an
			// early return below.
			result.CommitResult = new SynchronizationStepResult
			{
				Added = addedModels,
				Modified = updatedModels,
				Deleted = removedModels
			};
			// Resetting the shared lists lets the pull phase collect its own added, modified and
			// deleted models while CommitResult keeps the earlier lists.
			addedModels = null;
			updatedModels = null;
			removedModels = null;

			// With no stored synchronization time, DateTimeOffset.MinValue asks the server for
			// everything.
			var lastSynchronizedUtc = context.Storage.GetLastSynchronizedUtc() ?? DateTimeOffset.MinValue;

			// Both queries are started before either is awaited, so they run concurrently.
			var queryModifiedCategories = QueryCategoryAsync(new QueryCategoryRequest { ModifiedSinceUtc = lastSynchronizedUtc }, cancellationToken);
			var queryModifiedBooks = QueryBookAsync(new QueryBookRequest { ModifiedSinceUtc = lastSynchronizedUtc }, cancellationToken);

			var queryModifiedCategoriesResponse = await queryModifiedCategories;
			var queryModifiedBooksResponse = await queryModifiedBooks;

			// A failed query ends synchronization early; pushed changes are already saved and
			// UpdateResult stays unset.
			if (queryModifiedCategoriesResponse.Success == false)
			{
				addError(new SynchronizationError
				{
					ErrorType = SynchronizationErrorType.ApiError,
					ErrorMessage = $"Failed to query modified categories since {lastSynchronizedUtc}.",
					ApiValidationErrors = queryModifiedCategoriesResponse.ValidationErrors
				});

				return result;
			}
			if (queryModifiedBooksResponse.Success == false)
			{
				addError(new SynchronizationError
				{
					ErrorType = SynchronizationErrorType.ApiError,
					ErrorMessage = $"Failed to query modified books since {lastSynchronizedUtc}.",
					ApiValidationErrors = queryModifiedBooksResponse.ValidationErrors
				});

				return result;
			}

			// True when the server returned at least one category or book.
			var hasServerChanges =
				(queryModifiedCategoriesResponse.Categories != null && queryModifiedCategoriesResponse.Categories.Count > 0) ||
				(queryModifiedBooksResponse.Books != null && queryModifiedBooksResponse.Books.Count > 0);

			// With nothing to pull, storage is not saved again and the stored synchronization time
			// is left unchanged.
			if (!hasServerChanges)
			{
				return result;
			}

			if (queryModifiedCategoriesResponse.Categories != null && queryModifiedCategoriesResponse.Categories.Count > 0)
			{
				// A missing LastModifiedUtc is reported but the returned categories are still
				// applied.
				if (queryModifiedCategoriesResponse.LastModifiedUtc == null)
				{
					addError(new SynchronizationError
					{
						ErrorType = SynchronizationErrorType.ApiConsistencyError,
						ErrorMessage = $"Unexpected server result when quering modified categories since {lastSynchronizedUtc}: result is not empty but LastModifiedUtc is null."
					});
				}

				foreach (var category in queryModifiedCategoriesResponse.Categories)
				{
					ILocalCategory localCategory;
					// TryGetValue leaves localCategory null for ids unknown locally.
					allCategoriesDict.TryGetValue(category.Id, out localCategory);

					if (localCategory == null)
					{
						// Unknown ids create a new local category counted as added; existing ones
						// count as modified, or as deleted when deleted locally, and all are
						// overwritten with the server data.
						localCategory = context.Storage.CreateCategory(category.Id);
						(addedModels ?? (addedModels = new List<ILocalModel>())).Add(localCategory);
					}
					else if (!localCategory.IsDeleted)
						(updatedModels ?? (updatedModels = new List<ILocalModel>())).Add(localCategory);
					else
						(removedModels ?? (removedModels = new List<ILocalModel>())).Add(localCategory);

					localCategory.Read(category);
				}
			}

			if (queryModifiedBooksResponse.Books != null && queryModifiedBooksResponse.Books.Count > 0)
			{
				// Same check as for categories; processing continues.
				if (queryModifiedBooksResponse.LastModifiedUtc == null)
				{
					addError(new SynchronizationError
					{
						ErrorType = SynchronizationErrorType.ApiConsistencyError,
						ErrorMessage = $"Unexpected server result when quering modified books since {lastSynchronizedUtc}: result is not empty but LastModifiedUtc is null."
					});
				}

				foreach (var book in queryModifiedBooksResponse.Books)
				{
					ILocalBook localBook;
					allBooksDict.TryGetValue(book.Id, out localBook);

					// Server book data is read only when the server marks the book modified or no
					// local book exists; bookmarks and position below are applied in either case.
					var read = book.IsModified == true || localBook == null;

					if (localBook == null)
					{
						// Creation and classification follow the category rules above.
						localBook = context.Storage.CreateBook(book.Id);
						(addedModels ?? (addedModels = new List<ILocalModel>())).Add(localBook);
					}
					else if (!localBook.IsDeleted)
						(updatedModels ?? (updatedModels = new List<ILocalModel>())).Add(localBook);
					else
						(removedModels ?? (removedModels = new List<ILocalModel>())).Add(localBook);

					if (read)
					{
						localBook.Read(book);

						// Server category descriptors are turned into storage descriptors; a null
						// list from the server sets null categories.
						var categories = book.Categories == null ? null : book.Categories.Select(i => context.Storage.CreateCategoryDescriptor(i.Type, i.Id)).ToList();

						localBook.SetCategories(categories);
					}

					if (book.Bookmarks != null && book.Bookmarks.Count > 0)
					{
						// Keyed by bookmark id when the local book has bookmarks; otherwise every
						// server bookmark is created fresh.
						var localBookmarkDict = localBook.Bookmarks != null && localBook.Bookmarks.Count > 0 ? localBook.Bookmarks.ToDictionary(i => i.Id) : null;
						foreach (var serverDescriptor in book.Bookmarks)
						{
							ILocalBookmark localBookmarkDescriptor = null;
							if (localBookmarkDict != null)
								localBookmarkDict.TryGetValue(serverDescriptor.Id, out localBookmarkDescriptor);

							// A server bookmark with no local match is created in storage for this
							// book before being read.
							if (localBookmarkDescriptor == null) localBookmarkDescriptor = context.Storage.CreateBookmark(localBook, serverDescriptor.Id);

							localBookmarkDescriptor.Read(serverDescriptor);
						}
					}

					if (book.Position != null)
					{
						// A server position with no local one makes storage create one before it
						// is read.
						if (localBook.Position == null)
							context.Storage.CreatePosition(localBook);

						localBook.Position.Read(book.Position);
					}
				}
			}

			// The new synchronization time is the later of the two query times: categories at
			// 10:00 and books at 10:05 gives 10:05; a null category time falls back to the book
			// time, which may also be null.
			var lastModifiedUtc = queryModifiedCategoriesResponse.LastModifiedUtc;
			if (lastModifiedUtc == null || (queryModifiedBooksResponse.LastModifiedUtc != null && queryModifiedBooksResponse.LastModifiedUtc.Value > lastModifiedUtc.Value))
				lastModifiedUtc = queryModifiedBooksResponse.LastModifiedUtc;

			//сохранить изменения
			await context.Storage.SaveChangesAsync(cancellationToken, lastModifiedUtc);
			// The pull phase outcome is returned alongside the push outcome and any collected
			// errors.
			result.UpdateResult = new SynchronizationStepResult
			{
				Added = addedModels,
				Modified = updatedModels,
				Deleted = removedModels
			};

			return result;
		}

		public Task<PutRatingResponse> PutRatingAsync(PutRatingRequest request, CancellationToken cancellationToken)
		{
			// Putting a rating always requires a token.
			if (request == null) throw new ArgumentNullException(nameof(request));
			EnsureAuthorized();

			return PostAsync<PutRatingRequest, PutRatingResponse>("api/rating/put", request, _token, cancellationToken);
		}

		public Task<GetRatingResponse> GetRatingAsync(GetRatingRequest request, CancellationToken cancellationToken)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			// A token is required only when the request names a book or asks for the user's own
			// rating; otherwise _token may be null and the request goes out without an
			// Authorization header.
			if (request.BookId != null || request.IncludeMy == true)
				EnsureAuthorized();

			return PostAsync<GetRatingRequest, GetRatingResponse>("api/rating/get", request, _token, cancellationToken);
		}

		public Task<PutAutoRatingResponse> PutAutoRatingAsync(PutAutoRatingRequest request, CancellationToken cancellationToken)
		{
			// No authorization check: the token is sent if present and omitted if null.
			if (request == null) throw new ArgumentNullException(nameof(request));

			return PostAsync<PutAutoRatingRequest, PutAutoRatingResponse>("api/stat/put", request, _token, cancellationToken);
		}

		#endregion

		#region Services

		/// <summary>
		/// Shared guard for methods that need a token; throws InvalidOperationException while
		/// _token is null.
		/// </summary>
		private void EnsureAuthorized()
		{
			if (!IsAuthorized)
				throw new InvalidOperationException("Requested operation require authorization.");
		}

		/// <summary>
		/// Authenticated JSON overload: no file, explicit token.
		/// </summary>
		private Task<TResponse> PostAsync<TRequest, TResponse>(string relativeUrl, TRequest request, string token, CancellationToken cancellationToken) where TResponse : ApiResponseBase where TRequest : ApiRequestBase
		{
			return PostAsync<TRequest, TResponse>(relativeUrl, request, null, token, cancellationToken);
		}

		/// <summary>
		/// Anonymous JSON overload: no file and no token, used for registration and token requests.
		/// </summary>
		private Task<TResponse> PostAsync<TRequest, TResponse>(string relativeUrl, TRequest request, CancellationToken cancellationToken) where TResponse : ApiResponseBase where TRequest : ApiRequestBase
		{
			return PostAsync<TRequest, TResponse>(relativeUrl, request, null, null, cancellationToken);
		}

		/// <summary>
		/// A new HttpClient is created and disposed for each request; a non-null file switches both
		/// the timeout and the body to multipart.
		/// </summary>
		internal async Task<TResponse> PostAsync<TRequest, TResponse>(string relativeUrl, TRequest request, BookFile file, string token, CancellationToken cancellationToken) where TResponse : ApiResponseBase where TRequest : ApiRequestBase
		{
			using (var httpClient = new HttpClient { Timeout = file != null ? _multipartTimeout : _defaultTimeout })
			{
				// The Authorization header is added only when a token is given.
				if (token != null)
					httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

				// The request object itself is modified, so the caller's instance carries the API
				// version after the call.
				request.ApiVersion = _apiVersion;

				var content = await GetContentAsync(request, file);
				// The full URL is the host string followed directly by the relative path.
				var httpResponse = await httpClient.PostAsync($"{_hostUrl}{relativeUrl}", content, cancellationToken);
				return await ReadResponseAsync<TResponse>(httpResponse);
			}
		}

		/// <summary>
		/// The body is read before the status is checked, so a failing request can carry the server
		/// reply with it.
		/// </summary>
		private static async Task<TResponse> ReadResponseAsync<TResponse>(HttpResponseMessage httpResponse) where TResponse : ApiResponseBase
		{
			var responseJson = await httpResponse.Content.ReadAsStringAsync();

			// Any status other than 200 throws InvalidOperationException with the request URL and
			// status; the raw body is stored under the "Response" key of Exception.Data.
			if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
			{
				var ex = new InvalidOperationException($"Api request failure: Url={httpResponse.RequestMessage.RequestUri}, StatusCode={httpResponse.StatusCode}");
				ex.Data.Add("Response", responseJson);
				throw ex;
			}

			// Deserialization runs on a separate task; an unexpected body shape surfaces as a
			// Json.NET exception rather than a response object.
			var response = await Task.Factory.StartNew(() => JsonConvert.DeserializeObject<TResponse>(responseJson));
			return response;
		}

		/// <summary>
		/// Chooses the body format: plain JSON when no file is attached, multipart otherwise.
		/// </summary>
		private static Task<HttpContent> GetContentAsync<TRequest>(TRequest request, BookFile file = null) where TRequest : ApiRequestBase
		{
			if (request == null) throw new ArgumentNullException(nameof(request));

			return file == null ? GetJsonContentAsync(request) : GetMultipartContentAsync(request, file);
		}

		/// <summary>
		/// Serialization runs on a separate task and the result is wrapped as UTF-8
		/// "application/json".
		/// </summary>
		private static async Task<HttpContent> GetJsonContentAsync<TRequest>(TRequest request) where TRequest : ApiRequestBase
		{
			var requestJson = await Task<string>.Factory.StartNew(() =>
			{
				if (request == null) throw new ArgumentNullException(nameof(request));
				return JsonConvert.SerializeObject(request);
			});

			var httpContent = new StringContent(requestJson, System.Text.Encoding.UTF8, "application/json");
			return httpContent;
		}

		/// <summary>
		/// The stream and file name must be present; either missing raises
		/// ArgumentOutOfRangeException naming the file parameter.
		/// </summary>
		private static async Task<HttpContent> GetMultipartContentAsync<TRequest>(TRequest request, BookFile file) where TRequest : ApiRequestBase
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			if (file == null) throw new ArgumentNullException(nameof(file));
			if (file.Stream == null) throw new ArgumentOutOfRangeException(nameof(file));
			if (string.IsNullOrEmpty(file.FileName)) throw new ArgumentOutOfRangeException(nameof(file));

			// MultipartContent with no arguments uses the "mixed" subtype; the JSON part comes
			// first and the file part second.
			var requestMultipartContent = new MultipartContent();

			var requestJson = await GetJsonContentAsync(request);
			// The JSON part is marked as form data so it travels as the request fields alongside
			// the file.
			requestJson.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
			requestMultipartContent.Add(requestJson);

			// The file stream is read when the content is sent, so it must stay open until
			// PostAsync completes; this code does not dispose it.
			var fileContent = new StreamContent(file.Stream);
			// The file part is labelled "book" and carries the caller's file name.
			fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = file.FileName, Name = "book" };
			requestMultipartContent.Add(fileContent);

			return requestMultipartContent;
		}

		#endregion
	}
}
