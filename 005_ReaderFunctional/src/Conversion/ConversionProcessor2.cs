/*
 * Turns one section's markup into a flat list of content items and marks the items that stored
 * highlight bookmarks cover. Convert picks a parser for the format and gives it the book and
 * chapter paths. The parser parses the section and numbers its items from sectionStartIndex.
 * GetHighlightedItems then loads the book's highlight bookmarks and stamps each bookmark's anchor
 * index and color on the matching items. A format without a parser yields null, not an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Functional.Processors;
using Reader.Shared.Utilities;

namespace Reader.Functional.Conversion
{
	/// <summary>
	/// Conversion processor for new design
	/// </summary>
	public class ConversionProcessor2
	{
		public List<ContentItem> Convert(string xml, Formats format, int sectionStartIndex, IFormatProcessor formatProcessor, string filePath, string chapterFilePath)
		{
			IParser parser = this.GetParser(format);

			if (parser == null)
			{
				return null;
			}

			// Both paths must be set before GetContent, because image paths are resolved against
			// ChapterFilePath during parsing.
			parser.FilePath = filePath;
			parser.ChapterFilePath = chapterFilePath;

			List<ContentItem> items = new List<ContentItem>();
			try
			{
				items = this.GetHighlightedItems(parser.GetContent(xml, sectionStartIndex, formatProcessor), filePath, sectionStartIndex);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return items;
		}

		private List<ContentItem> GetHighlightedItems(List<ContentItem> items, string filePath, int sectionStartIndex)
		{
			if (items.Count == 0)
			{
				return items;
			}

			BookmarkManager bookmarkManager = new BookmarkManager(filePath);

			// Loads every highlight bookmark bound to the book, blocking until the async call
			// finishes.
			List<BookMark> bookmarks = AsyncUtilities.RunSync(() => bookmarkManager.GetBookBoundBookmarks(filePath, BookMarkType.Highlight));

			foreach (BookMark bookmark in bookmarks)
			{
				// A bookmark applies only when its anchor lies between the first and last item's
				// Index, that is, inside this section.
				if (items[0].Index <= bookmark.AnchorIndex && items[items.Count - 1].Index >= bookmark.AnchorIndex)
				{
					// Items are numbered consecutively from sectionStartIndex, so the anchor minus
					// that start is a list position: anchor 105 in a section starting at 100
					// begins at items[5].
					int countShift = bookmark.AnchorIndex - sectionStartIndex;

					// One item is marked per space-separated word of the bookmark text, stopping
					// at the list end; a three-word highlight at position 5 marks items 5, 6 and
					// 7.
					for (int i = countShift; i < countShift + bookmark.Content.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).Count() && i < items.Count; i++)
					{
						items[i].HighlightAnchorIndex = bookmark.AnchorIndex;
						items[i].HighlightColor = bookmark.Color;
					}
				}
			}

			return items;
		}

		private IParser GetParser(Formats format)
		{
			switch (format)
			{
				case Formats.FB2:
					return new FB2Converter2();

				case Formats.EPUB:
					return new EpubConverter2();

				case Formats.TXT:
					return new TextConverter();

				default:
					return null;
			}
		}
	}
}
