using Reader.Functional.Objects;
using Reader.Shared.Objects;
using Reader.Shared.Objects.Epub;
using System;

namespace Reader.Functional.Processors
{
	/// <summary>
	/// Interface which is implemented by FormatProcessor clasess
	/// </summary>
	public interface IFormatProcessor
	{
		/// <summary>
		/// Gets the title of the book
		/// </summary>
		string BookTitle
		{
			// All members are read-only; a processor exposes book data that has already been
			// parsed.
			get;
		}
		/// <summary>
		/// Gets the author.
		/// </summary>
		string AuthorName
		{
			get;
		}
		/// <summary>
		/// Gets the cover image if present.
		/// </summary>
		byte[] CoverImage
		{
			get;
		}
		/// <summary>
		/// Gets the cover image link.
		/// </summary>
		string CoverPageImageLink
		{
			get;
		}
		/// <summary>
		/// Gets all the book sections (chapters).
		/// </summary>
		BookSection[] Sections
		{
			// Sections are matched with the sectionStartIndex passed to IParser.GetContent.
			get;
		}
		/// <summary>
		/// Gets the navigation items (links, footnote links,...).
		/// </summary>
		NavPoint[] NavigationItems
		{
			get;
		}
		/// <summary>
		/// Gets the book description if present.
		/// </summary>
		string BookDescription
		{
			get;
		}
		/// <summary>
		/// Gets name of genres (if present in the book).
		/// </summary>
		string[] Genres
		{
			get;
		}

		/// <summary>
		/// Gets BodyInnerXmlItems
		/// </summary>
		BodyInnerXmlItem[] BodyInnerXmlItems
		{
			get;
		}
		/// <summary>
		/// Gets collection of notes.
		/// </summary>
		NoteItem[] Notes
		{
			get;
		}
		/// <summary>
		/// Gets the note items by specified source file and note id.
		/// </summary>
		/// <param name="sourceFile">Source file</param>
		/// <param name="noteId">The note identifier</param>
		/// <returns>Array of note items</returns>
		NoteItem[] GetNotes(string sourceFile, string noteId);
	}
}
