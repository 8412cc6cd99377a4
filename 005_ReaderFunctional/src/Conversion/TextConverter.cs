using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Functional.Processors;
using Reader.Shared.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Text;

namespace Reader.Functional.Conversion
{
	/// <summary>
	/// Processes input text (typically from txt file)
	/// </summary>
	public class TextConverter : IParser
	{
		/// <summary>
		/// Gets the content items (from the specified input string).
		/// </summary>
		/// <param name="xml">Input string source data</param>
		/// <param name="sectionStartIndex">Index of the first section in the input text (e.g. 5 for sections with index 5 and 6)</param>
		/// <param name="formatProcessor">Format processor</param>
		/// <returns>Returns collection of content items</returns>
		public List<ContentItem> GetContent(string xml, int sectionStartIndex, IFormatProcessor formatProcessor)
		{
			// Word indexes continue from the section start index; with a start of 5, the third
			// word gets index 7.
			_index = sectionStartIndex;
			return ToContentItems(xml);
		}

		/// <summary>
		/// Present value of index. When encountered FootnoteBody node, 
		/// it gets the specified value and increments it.
		/// </summary>
		private int _index;

		/// <summary>
		/// Gets collection of content items where one item is a single word and rest is new line character
		/// </summary>
		/// <param name="content">The XML content.</param>
		/// <returns>Returns collection of content items</returns>
		private List<ContentItem> ToContentItems(string content)
		{
			List<ContentItem> items = new List<ContentItem>();
            var strings = SplitInWords(content);
			for (int i = 0; i < strings.Length; i++)
			{
				string s = strings[i];

				// A newline at position 0 or 1 counts as a break before the word, so the break is
				// set on the previous item.
				int newLinePosition = s.IndexOf("\n", StringComparison.OrdinalIgnoreCase);
				int newLineWindowsPosition = s.IndexOf("\r\n", StringComparison.OrdinalIgnoreCase);
				bool containsNewLine = newLinePosition > -1 && newLinePosition < 2;
				bool containsNewLineWindows = newLineWindowsPosition > -1 && newLineWindowsPosition < 2;

				ContentItem item = new ContentItem()
				{
					ItemType = ContentType.Text,
					Index = i + _index,
				};
			
				// Newline characters are removed from the stored text; breaks survive only as
				// attributes.
				s = s.Replace("\r\n", "").Replace("\n", "");

				// The first word cannot pass a leading break back, so a break at the very start of
				// the text is lost.
				if ((containsNewLine || containsNewLineWindows) && i > 0)
				{
					items[i - 1].Attributes.Add(
						new FormattingAttribute { Type = FormattingType.Paragraph });
				}

				// The original string is checked here, because s has already had its newlines
				// removed.
				if (strings[i].EndsWith("\n") || strings[i].EndsWith("\r\n"))
				{
					item.Attributes.Add(new FormattingAttribute { Type = FormattingType.Paragraph });
				}

				item.SetContent(s);
				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// Splits text to "words" (keeps "space" characters)
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		private string[] SplitInWords(string text)
		{
			// Splitting on single spaces keeps empty entries, so "a  b" gives "a", "", "b".
			var array = text.Split(' ');
			var result = new List<string>();
			foreach(var element in array)
			{
				var newLine = element.Trim().IndexOf("\r\n", StringComparison.Ordinal);
				var newLine2 = element.Trim().IndexOf("\n", StringComparison.Ordinal);
				if(newLine > -1)
				{
					// For "\r\n" text, splitting on '\r' leaves "\n" at the front of each later
					// piece. For example, "a\r\nb" becomes "a" and "\nb".
					var elements = element.Split('\r');
					result.AddRange(elements);
				}
				else if(newLine2 > -1)
				{
					var elements = element.Split('\n');
					for (int i = 0; i < elements.Length; i++)
					{
						if(i > 0)
						{
							// For "\n" text, each piece after the first gets its newline back in
							// front, which matches the "\r\n" case.
							elements[i] = "\n" + elements[i];
						}
					}
					result.AddRange(elements);
				}
				else
				{
					result.Add(element);
				}
			}
			return result.ToArray();
		}

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string FilePath { get; set; }
        /// <summary>
        /// Gets or sets the chapter file path.
        /// </summary>
        /// <value>
        /// The chapter file path.
        /// </value>
        public string ChapterFilePath { get; set; }
	}
}
