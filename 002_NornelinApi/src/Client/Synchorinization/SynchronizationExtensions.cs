using System;
using System.Collections.Generic;
using System.Linq;
using Nornelin.Api.Data.Models;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Provides extension methods for API synchronization.
	/// </summary>
	public static class SynchronizationExtensions
	{
		/// <summary>
		/// Filters a collection of dirty books, returning only those which are new.
		/// </summary>
		/// <param name="dirtyBooks">Dirty books.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="dirtyBooks"/> is null.</exception>
		public static IEnumerable<DirtyBook> New(this IEnumerable<DirtyBook> dirtyBooks)
		{
			if (dirtyBooks == null)
				throw new ArgumentNullException(nameof(dirtyBooks));
			// Deferred: the filter runs when enumerated, not when called.
			return dirtyBooks.Where(dirtyBook => dirtyBook.IsNewBook);
		}

		/// <summary>
		/// Converts a collection of books into a collection of dirty book snapshots.
		/// Only those books which are dirty or have dirty additions are returned.
		/// </summary>
		/// <param name="localBooks">Books.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="localBooks"/> is null.</exception>
		public static IEnumerable<DirtyBook> Dirty(this IEnumerable<ILocalBook> localBooks)
		{
			if (localBooks == null)
				throw new ArgumentNullException(nameof(localBooks));
			// Each book is wrapped once so DirtyBook() is computed only once per book; books with
			// nothing to send drop out as null.
			return localBooks
				.Select(book => new { book, dirtyBook = book.DirtyBook() })
				.Where(i => i.dirtyBook != null)
				.Select(i => i.dirtyBook);
		}

		/// <summary>
		/// Checks whether the specified model is new.
		/// </summary>
		/// <param name="localModel">Local model.</param>
		/// <returns></returns>
		public static bool IsNew<T>(this T localModel) where T : ILocalModel => localModel.Version == null;

		/// <summary>
		/// Filters a collection of models, returning only those which are new.
		/// </summary>
		/// <param name="localModels">A collection of models.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="localModels"/> is null.</exception>
		public static IEnumerable<T> New<T>(this IEnumerable<T> localModels) where T : ILocalModel
		{
			if (localModels == null)
				throw new ArgumentNullException(nameof(localModels));
			// Deferred, like the other filters here.
			return localModels.Where(model => IsNew(model));
		}

		/// <summary>
		/// Filters a collection of models, returning only those which are dirty.
		/// </summary>
		/// <param name="localModels">A collection of models.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="localModels"/> is null.</exception>
		public static IEnumerable<T> Dirty<T>(this IEnumerable<T> localModels) where T : ILocalModel
		{
			if (localModels == null)
				throw new ArgumentNullException(nameof(localModels));
			return localModels.Where(model => model.IsDirty);
		}

		/// <summary>
		/// Converts a dirty book snapshot into an addition delete request. Returns null
		/// if there are no nested additions. The dirty book must exist on the server.
		/// </summary>
		/// <param name="dirtyBook">Dirty book.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown when <paramref name="dirtyBook"/> is new or has no nested additions.
		/// </exception>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="dirtyBook"/> is null.</exception>
		public static DeleteAdditionRequest ToDeleteAdditionRequest(this DirtyBook dirtyBook)
		{
			if (dirtyBook == null)
				throw new ArgumentNullException(nameof(dirtyBook));
			// Deleting additions needs a book the server already has, so a new book or one without
			// dirty additions is a caller error.
			if (dirtyBook.IsNewBook || !dirtyBook.HasAdditions)
				throw new ArgumentOutOfRangeException(nameof(dirtyBook));

			var request = new DeleteAdditionRequest
			{
				BookId = dirtyBook.BookId
			};
			if (dirtyBook.Bookmarks != null && dirtyBook.Bookmarks.Count > 0)
			{
				// Only deleted bookmarks go in; undeleted ones travel in the put request.
				// Version() throws if a deleted bookmark has no version.
				request.Bookmarks = dirtyBook.Bookmarks
					.Where(i => i.IsDeleted)
					.Select(i => i.ToLocalDescriptor())
					.ToList();
			}
			if (dirtyBook.Position != null)
			{
				// A position that is dirty but not deleted is left for the put request.
				if (dirtyBook.Position.IsDeleted)
					request.Position = dirtyBook.Position.ToLocalVersion();
			}
			// Null rather than an empty request, e.g. when all dirty bookmarks are live edits and
			// the position is not deleted.
			return (request.Bookmarks == null || request.Bookmarks.Count == 0) && request.Position == null
				? null
				: request;
		}

		/// <summary>
		/// Converts a dirty book snapshot into an addition put request. Returns null if
		/// there are no dirty bookmarks or a position.
		/// </summary>
		/// <param name="dirtyBook">Dirty book.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown when <paramref name="dirtyBook"/> is new or has no dirty additions.
		/// </exception>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="dirtyBook"/> is null.</exception>
		public static PutAdditionRequest ToPutAdditionRequest(this DirtyBook dirtyBook)
		{
			if (dirtyBook == null)
				throw new ArgumentNullException(nameof(dirtyBook));
			// Same precondition as the delete request; both are built from one snapshot and split
			// by IsDeleted.
			if (dirtyBook.IsNewBook || !dirtyBook.HasAdditions)
				throw new ArgumentOutOfRangeException(nameof(dirtyBook));

			var request = new AdditionEditor
			{
				BookId = dirtyBook.BookId
			};
			if (dirtyBook.Bookmarks != null && dirtyBook.Bookmarks.Count > 0)
			{
				// Deleted bookmarks are excluded here; they go through ToDeleteAdditionRequest.
				request.Bookmarks = dirtyBook.Bookmarks
					.Where(i => !i.IsDeleted)
					.Select(i => i.ToEditor())
					.ToList();
			}
			if (dirtyBook.Position != null)
			{
				if (!dirtyBook.Position.IsDeleted)
					request.Position = new PositionEditor
					{
						Value = dirtyBook.Position.Value,
						Version = new LocalVersion
						{
							LocalModifiedUtc = dirtyBook.Position.LocalModifiedUtc(),
							Version = dirtyBook.Position.Version,
						},
					};
			}
			// Wraps the single book's additions in a one-item batch; null when nothing remained
			// after excluding deletions.
			return (request.Bookmarks == null || request.Bookmarks.Count == 0) && request.Position == null
				? null
				: new PutAdditionRequest
				{
					Additions = new[] { request },
				};
		}

		/// <summary>
		/// Converts a position into a LocalVersion.
		/// </summary>
		/// <param name="position">Position.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="position"/> is null.</exception>
		public static LocalVersion ToLocalVersion(this ILocalPosition position)
		{
			if (position == null)
				throw new ArgumentNullException(nameof(position));
			// Both values are required; a position with no version or no local change time throws.
			return new LocalVersion
			{
				LocalModifiedUtc = position.LocalModifiedUtc(),
				Version = position.Version(),
			};
		}

		/// <summary>
		/// Converts a bookmark into a LocalDescriptor.
		/// </summary>
		/// <param name="bookmark">Bookmark.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="bookmark"/> is null.</exception>
		public static LocalDescriptor ToLocalDescriptor(this ILocalBookmark bookmark)
		{
			if (bookmark == null)
				throw new ArgumentNullException(nameof(bookmark));
			// Used for deletions, so the bookmark must already have a server version.
			return new LocalDescriptor
			{
				Id = bookmark.Id,
				LocalModifiedUtc = bookmark.LocalModifiedUtc(),
				Version = bookmark.Version(),
			};
		}

		/// <summary>
		/// Converts a bookmark into a BookmarkEditor.
		/// </summary>
		/// <param name="bookmark">Bookmark.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="bookmark"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when the bookmark id is empty.</exception>
		public static BookmarkEditor ToEditor(this ILocalBookmark bookmark)
		{
			if (bookmark == null)
				throw new ArgumentNullException(nameof(bookmark));
			// An empty id is rejected so the server can tell bookmarks apart.
			if (bookmark.Id == Guid.Empty)
				throw new ArgumentOutOfRangeException(nameof(bookmark));
			return new BookmarkEditor
			{
				Id = bookmark.Id,
				Position = bookmark.Position,
				Color = bookmark.Color,
				Note = bookmark.Note,
				Content = bookmark.Content,
				Type = bookmark.Type,
				SelectionStart = bookmark.SelectionStart,
				SelectionEnd = bookmark.SelectionEnd,
				Version = new LocalVersion
				{
					LocalModifiedUtc = bookmark.LocalModifiedUtc(),
					Version = bookmark.Version,
				},
			};
		}

		/// <summary>
		/// Converts a book model to a dirty book snapshot, or null if the specified book
		/// is not dirty.
		/// </summary>
		/// <param name="book">Book.</param>
		/// <returns></returns>
		public static DirtyBook DirtyBook(this ILocalBook book)
		{
			// The constructor throws for null or empty-id books, so this is not a null-safe
			// lookup.
			var dirtyBook = new DirtyBook(book);
			return !dirtyBook.IsEmpty ? dirtyBook : null;
		}

		/// <summary>
		/// Returns a collection of dirty bookmarks.
		/// </summary>
		/// <param name="book">Book.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="book"/> is null.</exception>
		public static IEnumerable<ILocalBookmark> DirtyBookmarks(this ILocalBook book)
		{
			if (book == null)
				throw new ArgumentNullException(nameof(book));
			// A book with no bookmark collection yields an empty sequence rather than failing.
			if (book.Bookmarks == null)
				yield break;
			foreach (var bookmark in book.Bookmarks.Where(bookmark => bookmark.IsDirty))
				yield return bookmark;
		}

		/// <summary>
		/// Converts the specified category into an edit request.
		/// </summary>
		/// <param name="category">Category.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="category"/> is null.</exception>
		public static EditCategoryRequest ToEditRequest(this ILocalCategory category)
		{
			if (category == null)
				throw new ArgumentNullException(nameof(category));
			// Editing needs the server version; a category that was never added throws here.
			return new EditCategoryRequest
			{
				Id = category.Id,
				DisplayName = category.DisplayName,
				Version = new LocalVersion
				{
					LocalModifiedUtc = category.LocalModifiedUtc(),
					Version = category.Version(),
				}
			};
		}

		/// <summary>
		/// Converts the specified book into an edit request.
		/// </summary>
		/// <param name="book">Book.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="book"/> is null.</exception>
		public static EditBookRequest ToEditRequest(this ILocalBook book)
		{
			if (book == null)
				throw new ArgumentNullException(nameof(book));
			var request = new EditBookRequest();
			// Shared fields are written first; Version is set afterwards because only edits carry
			// it.
			book.WriteRequest(request);
			request.Version = new LocalVersion
			{
				LocalModifiedUtc = book.LocalModifiedUtc(),
				Version = book.Version(),
			};
			return request;
		}

		/// <summary>
		/// Converts the specified category into an add request.
		/// </summary>
		/// <param name="category">Category.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="category"/> is null.</exception>
		public static AddCategoryRequest ToAddRequest(this ILocalCategory category)
		{
			if (category == null)
				throw new ArgumentNullException(nameof(category));
			// Adds carry only the local change time; the server assigns the version.
			return new AddCategoryRequest
			{
				Id = category.Id,
				DisplayName = category.DisplayName,
				LocalModifiedUtc = category.LocalModifiedUtc(),
			};
		}

		/// <summary>
		/// Converts the specified book into an add request. 
		/// </summary>
		/// <param name="book">Book.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="book"/> is null.</exception>
		public static AddBookRequest ToAddRequest(this ILocalBook book)
		{
			if (book == null)
				throw new ArgumentNullException(nameof(book));
			var request = new AddBookRequest();
			book.WriteRequest(request);
			request.LocalModifiedUtc = book.LocalModifiedUtc();
			// A new book carries its position and all bookmarks not deleted in one request, with no
			// dirty filtering.
			if (book.Position != null)
			{
				request.Position = new PositionEditor
				{
					Value = book.Position.Value,
					Version = new LocalVersion
					{
						LocalModifiedUtc = book.Position.LocalModifiedUtc(),
					},
				};
			}
			if (book.Bookmarks != null && book.Bookmarks.Count > 0)
			{
				request.Bookmarks = book.Bookmarks
					.Where(i => !i.IsDeleted)
					.Select(i => i.ToEditor())
					.ToList();
			}
			return request;
		}

		/// <summary>
		/// Fills fields shared by add and edit requests; an empty book id throws.
		/// </summary>
		static void WriteRequest(this ILocalBook book, BookRequestBase request)
		{
			if (book == null)
				throw new ArgumentNullException(nameof(book));
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			if (book.Id == Guid.Empty)
				throw new ArgumentOutOfRangeException(nameof(book));

			request.BookId = book.Id;
			request.Author = book.Author;
			request.Title = book.Title;
			request.OpenedUtc = book.OpenedUtc;
			request.SynchronizationEnabled = book.SynchronizationEnabled;
			// Null categories stay null instead of becoming an empty list.
			request.Categories = book.Categories?.Select(i => new CategoryDescriptorEditor
			{
				Type = i.Type,
				Id = i.Id,
			}).ToList();
		}

		/// <summary>
		/// Imports the specified API category into the local category.
		/// </summary>
		/// <param name="category">Local category.</param>
		/// <param name="apiCategory">API category.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="category"/> or <paramref name="apiCategory"/> is null.</exception>
		public static void Read(this ILocalCategory category, ApiCategory apiCategory)
		{
			if (category == null)
				throw new ArgumentNullException(nameof(category));
			if (apiCategory == null)
				throw new ArgumentNullException(nameof(apiCategory));

			// Overwrites every synced field with the server copy, including IsDeleted and Version;
			// IsDirty is not touched here.
			category.DisplayName = apiCategory.DisplayName;
			category.IsDeleted = apiCategory.IsDeleted;
			category.Version = apiCategory.Version;
			category.CreatedUtc = apiCategory.CreatedUtc;
			category.ModifiedUtc = apiCategory.ModifiedUtc;

			// local modified
			category.LocalModifiedUtc = apiCategory.LocalModifiedUtc;
		}

		/// <summary>
		/// Imports the specified API book to the local book.
		/// </summary>
		/// <param name="book">Local book.</param>
		/// <param name="apiBook">API book.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="book"/> or <paramref name="apiBook"/> is null.</exception>
		public static void Read(this ILocalBook book, ApiBook apiBook)
		{
			if (book == null)
				throw new ArgumentNullException(nameof(book));
			if (apiBook == null)
				throw new ArgumentNullException(nameof(apiBook));

			// DownloadUrl comes only from the server; WriteRequest never sends it.
			book.Title = apiBook.Title;
			book.Author = apiBook.Author;
			book.DownloadUrl = apiBook.DownloadUrl;
			book.SynchronizationEnabled = apiBook.SynchronizationEnabled;
			book.IsDeleted = apiBook.IsDeleted;
			book.Version = apiBook.Version;
			book.CreatedUtc = apiBook.CreatedUtc;
			book.ModifiedUtc = apiBook.ModifiedUtc;
			book.OpenedUtc = apiBook.OpenedUtc;

			// local modified
			book.LocalModifiedUtc = apiBook.LocalModifiedUtc;
		}

		/// <summary>
		/// Imports the specified API bookmark to the local bookmark.
		/// </summary>
		/// <param name="bookmark">Local bookmark.</param>
		/// <param name="apiBookmark">API bookmark.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="bookmark"/> or <paramref name="apiBookmark"/> is null.</exception>
		public static void Read(this ILocalBookmark bookmark, ApiBookmark apiBookmark)
		{
			if (bookmark == null)
				throw new ArgumentNullException(nameof(bookmark));
			if (apiBookmark == null)
				throw new ArgumentNullException(nameof(apiBookmark));

			bookmark.Position = apiBookmark.Position;
			bookmark.SelectionStart = apiBookmark.SelectionStart;
			bookmark.SelectionEnd = apiBookmark.SelectionEnd;
			bookmark.Color = apiBookmark.Color;
			bookmark.Note = apiBookmark.Note;
			bookmark.Content = apiBookmark.Content;
			bookmark.Type = apiBookmark.Type;
			bookmark.IsDeleted = apiBookmark.IsDeleted;
			bookmark.Version = apiBookmark.Version;
			bookmark.CreatedUtc = apiBookmark.CreatedUtc;
			bookmark.ModifiedUtc = apiBookmark.ModifiedUtc;

			// local modified
			bookmark.LocalModifiedUtc = apiBookmark.LocalModifiedUtc;
		}

		/// <summary>
		/// Imports the specified API position to the local position.
		/// </summary>
		/// <param name="position">Local position.</param>
		/// <param name="apiPosition">API position.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="position"/> or <paramref name="apiPosition"/> is null.</exception>
		public static void Read(this ILocalPosition position, ApiPosition apiPosition)
		{
			if (position == null)
				throw new ArgumentNullException(nameof(position));
			if (apiPosition == null)
				throw new ArgumentNullException(nameof(apiPosition));

			position.Value = apiPosition.Value;
			position.IsDeleted = apiPosition.IsDeleted;
			position.Version = apiPosition.Version;
			position.CreatedUtc = apiPosition.CreatedUtc;
			position.ModifiedUtc = apiPosition.ModifiedUtc;

			// local modified
			position.LocalModifiedUtc = apiPosition.LocalModifiedUtc;
		}

		/// <summary>
		/// Returns a position if it's dirty.
		/// </summary>
		/// <param name="book">Book.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="book"/> is null.</exception>
		public static ILocalPosition DirtyPosition(this ILocalBook book)
		{
			if (book == null)
				throw new ArgumentNullException(nameof(book));
			// Null both when no position exists and when it is clean, so callers test one value.
			return book.Position == null || !book.Position.IsDirty
				? null
				: book.Position;
		}
	}
}
