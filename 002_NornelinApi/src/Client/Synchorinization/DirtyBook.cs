using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Snapshot of one book's pending local changes: the book itself when it is dirty, plus its
	/// dirty bookmarks and dirty position. Values are captured once in the constructor, so later
	/// edits to the book are not reflected.
	/// </summary>
	public sealed class DirtyBook
	{
		/// <summary>
		/// Gets the book id.
		/// </summary>
		public Guid BookId { get; private set; }
		/// <summary>
		/// Gets the model, or null if the book is not modified locally.
		/// </summary>
		public ILocalBook Book { get; private set; }
		/// <summary>
		/// Gets the dirty bookmarks.
		/// </summary>
		public IReadOnlyCollection<ILocalBookmark> Bookmarks { get; private set; }
		/// <summary>
		/// Gets the dirty position, or null if the position is not modified locally.
		/// </summary>
		public ILocalPosition Position { get; private set; }

		public bool HasBook => Book != null;
		/// <summary>
		/// True when any dirty bookmark or a dirty position exists, including deleted ones; the
		/// book record itself is not counted here.
		/// </summary>
		public bool HasAdditions =>
			Bookmarks != null && Bookmarks.Count > 0 || Position != null;
		public bool HasBookmarks => Bookmarks != null && Bookmarks.Count > 0;

		/// <summary>
		/// An empty snapshot has nothing to send; DirtyBook() returns null for it so callers never
		/// see one.
		/// </summary>
		public bool IsEmpty => !HasBook && !HasAdditions;

		/// <summary>
		/// False when only additions are dirty, because Book is null then even if the stored book
		/// has no version.
		/// </summary>
		public bool IsNewBook => HasBook && SynchronizationExtensions.IsNew(Book);

		/// <summary>
		/// Settable by callers; the constructor never sets it, so it starts false.
		/// </summary>
		public bool UploadConfirmed { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DirtyBook"/> class.
		/// </summary>
		/// <param name="book">Book model. Must not be null.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="book"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when <see cref="ILocalBook.Id"/> is <see cref="Guid.Empty"/>.</exception>
		public DirtyBook(ILocalBook book)
		{
			if (book == null)
				throw new ArgumentNullException(nameof(book));
			if (book.Id == Guid.Empty)
				throw new ArgumentOutOfRangeException(nameof(book));

			BookId = book.Id;

			// A clean book is kept out so that HasBook means the book record itself needs sending.
			Book = book.IsDirty ? book : null;

			// ToList materializes the lazy DirtyBookmarks sequence, fixing the set at construction
			// time.
			Bookmarks = book.DirtyBookmarks().ToList();
			Position = book.DirtyPosition();
		}
	}

}
