using System;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// A bookmark, note or highlight inside a book. Position and selection values are document
	/// offsets; selection bounds are nullable.
	/// </summary>
	public interface ILocalBookmark : ILocalModel
	{
		/// <summary>
		/// Gets or sets the bookmark id.
		/// </summary>
		Guid Id { get; set; }
		/// <summary>
		/// Gets or sets the type of the bookmark.
		/// </summary>
		/// <remarks>
		/// 0 = Fav
		/// 1 = Note
		/// 2 = Hilite
		/// </remarks>
		int Type { get; set; }
		/// <summary>
		/// Gets or sets the position of the bookmark, in document offset.
		/// </summary>
		long Position { get; set; }
		/// <summary>
		/// Gets or sets the selection start document offset.
		/// </summary>
		long? SelectionStart { get; set; }
		/// <summary>
		/// Gets or sets the selection end document offset.
		/// </summary>
		long? SelectionEnd { get; set; }
		/// <summary>
		/// Gets or sets the hilite color in HtmlNamedValue representation.
		/// </summary>
		string Color { get; set; }
		/// <summary>
		/// Gets or sets the note content.
		/// </summary>
		string Note { get; set; }
		/// <summary>
		/// Gets or sets the hilited content.
		/// </summary>
		string Content { get; set; }
	}
}
