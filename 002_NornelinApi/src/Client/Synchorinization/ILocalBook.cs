using System;
using System.Collections.Generic;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Provides access to a locally stored book.
	/// </summary>
	public interface ILocalBook : ILocalModel
	{
		/// <summary>
		/// Gets or sets the book id.
		/// </summary>
		Guid Id { get; set; }
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		string Title { get; set; }
		/// <summary>
		/// Gets or sets the author.
		/// </summary>
		string Author { get; set; }
		/// <summary>
		/// Gets or sets the URL where the book file can be downloaded from.
		/// </summary>
		string DownloadUrl { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the book should be synchronized to the server.
		/// </summary>
		bool SynchronizationEnabled { get; set; }
		/// <summary>
		/// Gets or sets the time the book has last been opened.
		/// </summary>
		DateTimeOffset? OpenedUtc { get; set; }
		/// <summary>
		/// Gets the position.
		/// </summary>
		ILocalPosition Position { get; }
		/// <summary>
		/// Gets a list of bookmarks.
		/// </summary>
		IReadOnlyCollection<ILocalBookmark> Bookmarks { get; }
		/// <summary>
		/// Gets a list of categories.
		/// </summary>
		IReadOnlyCollection<ILocalCategoryDescriptor> Categories { get; }

		/// <summary>
		/// Sets the specified list of categories.
		/// </summary>
		/// <param name="categories">Descriptors of the categories to relate to this book.</param>
		void SetCategories(IEnumerable<ILocalCategoryDescriptor> categories);
	}
}
