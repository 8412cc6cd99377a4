using Client.ELNONIX.Objects;
using Reader.Functional.Conversion;
using Reader.Functional.Objects;
using Reader.Functional.Processors.Hyphenation;
using Reader.Shared.Converters;
using Reader.Shared.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace Reader.Functional.Processors
{
	/// <summary>
	/// Lays a book out in pages. The book's content items (one per word or image) are read
	/// chapter by chapter through PartialContentItemCollection; a page is a list of measured lines.
	/// PageStartIndex is the index just before the first item of a page, and ContentIndex the
	/// index of the first item after it, so the next page starts at ContentIndex and the page
	/// before ends at PageStartIndex.
	/// </summary>
	public class FormattingProcessor
	{
		public static readonly DependencyProperty ContentItemProperty =
			DependencyProperty.RegisterAttached("ContentItem", typeof(ContentItem), typeof(FormattingProcessor), new PropertyMetadata(null));

		public static readonly DependencyProperty EndsWidthHyphenProperty =
			DependencyProperty.RegisterAttached("EndsWidthHyphen", typeof(object), typeof(FormattingProcessor), new PropertyMetadata(null));

		public static readonly DependencyProperty IsTitleLineProperty =
			DependencyProperty.RegisterAttached("IsTitleLine", typeof(object), typeof(FormattingProcessor), new PropertyMetadata(null));

		public delegate void FootnoteActivatedHandler(NoteItem footnote);

		public event FootnoteActivatedHandler FootnoteActivated;

		public event EventHandler ParsingCompleted;

		/// <summary>
		/// A pointer pressed or released on a line of a page.
		/// </summary>
		public event PointerEventHandler LinePanelPointerPressed;

		public event PointerEventHandler LinePanelPointerReleased;

		private readonly string filePath;
		private readonly Formats format;
		private IFormatProcessor formatProcessor;
		private FontFamily font = new FontFamily("Segoe UI");

		public FormattingProcessor(string filePath, Formats format, int startingIndex)
		{
			this.filePath = filePath;
			this.format = format;
			ContentIndex = startingIndex;
			PageStartIndex = startingIndex - 1;
			FontSize = 20;
			FontTitleSize = 22;
			ForegroundColor = new SolidColorBrush(Colors.Black);
			CurrentTextAlignment = TextAlignment.Left;
		}

		public PartialContentItemCollection ContentItems { get; private set; }

		public int ContentIndex { get; set; }

		public int PageStartIndex { get; set; }

		/// <summary>
		/// The top margin is the space between lines.
		/// </summary>
		public Thickness ContentMargin { get; set; }

		public FontFamily Font
		{
			get { return font; }
			set { font = value; }
		}

		public double FontSize { get; set; }

		public double FontTitleSize { get; set; }

		public Brush ForegroundColor { get; set; }

		public TextAlignment CurrentTextAlignment { get; set; }

		public void BeginParsing()
		{
			formatProcessor = ProcessorFactory.GetProcessor(format, filePath);
			ContentItems = new PartialContentItemCollection(formatProcessor, format, filePath);
			if (ParsingCompleted != null)
			{
				ParsingCompleted(this, EventArgs.Empty);
			}
		}

		#region Paragraphs

		/// <summary>
		/// A paragraph ends with the item that carries the Paragraph mark, and an image is a
		/// paragraph of its own.
		/// </summary>
		public bool IsParagraphEnd(ContentItem item)
		{
			return item.ItemType != ContentType.Text || ParsingUtilities.ContainsAttribute(FormattingType.Paragraph, item.Attributes);
		}

		private bool IsParagraphStart(ContentItem item)
		{
			return item.ItemType != ContentType.Text
				|| ParsingUtilities.ContainsAttribute(FormattingType.ParagraphStarts, item.Attributes)
				|| ParsingUtilities.ContainsAttribute(FormattingType.TitleStarts, item.Attributes);
		}

		private bool IsTitle(ContentItem item)
		{
			return ParsingUtilities.ContainsAttribute(FormattingType.Title, item.Attributes)
				|| ParsingUtilities.ContainsAttribute(FormattingType.TitleStarts, item.Attributes);
		}

		/// <summary>
		/// The items from the given index to the end of its paragraph.
		/// </summary>
		public List<ContentItem> GetParagraphForward(int index)
		{
			var items = new List<ContentItem>();
			for (int i = index; i < ContentItems.Count; i++)
			{
				var item = ContentItems[i];
				if (item == null)
					break;
				items.Add(item);
				if (IsParagraphEnd(item))
					break;
			}
			return items;
		}

		/// <summary>
		/// Forward: the paragraph that starts at ContentIndex; backward: the paragraph that ends at
		/// PageStartIndex, in reading order. The callers move the indexes on.
		/// </summary>
		public List<Inline> GetFormattedParagraph(LogicalDirection direction)
		{
			List<ContentItem> items;
			if (direction == LogicalDirection.Forward)
			{
				items = GetParagraphForward(ContentIndex);
			}
			else
			{
				items = new List<ContentItem>();
				for (int i = PageStartIndex; i > -1; i--)
				{
					var item = ContentItems[i];
					if (item == null || (items.Count > 0 && IsParagraphEnd(item)))
						break;
					items.Insert(0, item);
				}
			}

			var inlines = new List<Inline>();
			foreach (var item in items)
			{
				Inline inline;
				if (item.ItemType == ContentType.Image)
				{
					var image = new Image();
					SetImageContent(image, item);
					inline = new InlineUIContainer { Child = image };
				}
				else
				{
					var word = CreateWord(item);
					inline = new Run
					{
						Text = word.Value + " ",
						FontFamily = Font,
						FontSize = word.FontSize,
						FontStyle = word.FontStyle,
						FontWeight = word.FontWeight,
						Foreground = word.Foreground
					};
				}
				inline.SetValue(ContentItemProperty, item);
				inlines.Add(inline);
			}
			return inlines;
		}

		#endregion

		#region Pages

		/// <summary>
		/// Lays out the page that follows the preceding page (forward) or comes before it
		/// (backward); without one, forward starts at ContentIndex and backward ends at
		/// PageStartIndex. The processor's indexes are set to the new page's.
		/// </summary>
		public FormattingInfo GetPage(Size size, LogicalDirection direction, FormattingInfo preceding, bool hyphenation)
		{
			var info = new FormattingInfo();
			if (direction == LogicalDirection.Forward)
			{
				int start = preceding != null ? preceding.ContentIndex : ContentIndex;
				int next;
				info.PageLines = LayOut(start, int.MaxValue, size, size.Height, hyphenation, out next);
				info.PageStartIndex = start - 1;
				info.ContentIndex = next;
			}
			else
			{
				int end = preceding != null ? preceding.PageStartIndex : PageStartIndex;
				var lines = new List<FrameworkElementXaml>();
				int start = end + 1;
				// Whole paragraphs are laid out, back from the end, until they fill the page; the
				// page keeps the last lines that fit.
				while (start > 0 && lines.Sum(line => line.Height) < size.Height)
				{
					int paragraphStart = start - 1;
					while (paragraphStart > 0 && !IsParagraphStart(ContentItems[paragraphStart]) && !IsParagraphEnd(ContentItems[paragraphStart - 1]))
						paragraphStart--;
					var paragraphLines = LayOut(paragraphStart, start - 1, size, double.MaxValue, hyphenation, out _);
					lines.InsertRange(0, paragraphLines);
					start = paragraphStart;
				}
				double height = 0;
				int first = lines.Count;
				while (first > 0 && height + lines[first - 1].Height <= size.Height)
				{
					first--;
					height += lines[first].Height;
				}
				info.PageLines = lines.GetRange(first, lines.Count - first);
				info.PageStartIndex = info.PageLines.Count > 0 ? FirstIndex(info.PageLines[0]) - 1 : end;
				info.ContentIndex = end + 1;
			}
			ContentIndex = info.ContentIndex;
			PageStartIndex = info.PageStartIndex;
			return info;
		}

		private static int FirstIndex(FrameworkElementXaml line)
		{
			return line.Children[0].GetCustomValueOrDefault(new ContentItem()).Index;
		}

		/// <summary>
		/// Lays the items from start to last (inclusive) in lines of the page width, until the
		/// lines reach maxHeight; next is the index of the first item left out.
		/// </summary>
		private List<FrameworkElementXaml> LayOut(int start, int last, Size size, double maxHeight, bool hyphenation, out int next)
		{
			var lines = new List<FrameworkElementXaml>();
			double height = 0;
			FrameworkElementXaml line = null;
			double lineWidth = 0;
			int count = ContentItems.Count;
			int index = start;

			for (; index <= last && index < count; index++)
			{
				var item = ContentItems[index];
				if (item == null)
					break;

				if (item.ItemType == ContentType.Image)
				{
					double imageHeight = Math.Min(item.ImageHeight > 0 ? item.ImageHeight : size.Height / 2, size.Height);
					if (line != null)
					{
						height += FinishLine(line, lines, size.Width, lineWidth, false);
						line = null;
					}
					if (lines.Count > 0 && height + imageHeight > maxHeight)
						break;
					var image = new FrameworkElementXaml { Type = typeof(Image), Width = size.Width, Height = imageHeight };
					image.SetCustomValue(item);
					lines.Add(new FrameworkElementXaml { Height = imageHeight, Children = new List<FrameworkElementXaml> { image }, HorizontalAlignment = HorizontalAlignment.Center });
					height += imageHeight;
					continue;
				}

				var word = CreateWord(item);
				double wordWidth = word.GetComputedSize().Width;
				double spaceWidth = SpaceWidth(word);

				if (line != null && (IsParagraphStart(item) || IsTitle(item) != (line.IsTitleLine == 1)))
				{
					height += FinishLine(line, lines, size.Width, lineWidth, false);
					line = null;
				}
				if (line != null && lineWidth + wordWidth > size.Width)
				{
					// With hyphenation the word's head ends the line, when it fits there and the
					// tail still fits on the page.
					if (hyphenation && height + 2 * line.Height <= maxHeight)
					{
						// Hyphenate leaves the word it is given holding the tail, measured.
						var tail = CreateWord(item);
						var parts = new HyphenationProcessor().Hyphenate(tail, lineWidth + wordWidth - size.Width);
						var head = CreateWord(item);
						head.Value = parts[0];
						if (parts[0].Length > 0 && lineWidth + head.GetComputedSize().Width <= size.Width)
						{
							AddWord(line, head, 0);
							line.EndsWidthHyphen = 1;
							lineWidth += head.GetComputedSize().Width;
							word = tail;
							wordWidth = word.GetComputedSize().Width;
							// The tail is marked as a part of the word, so a selection reads
							// the word once.
							var part = item.Clone();
							part.IsHyphenationPart = true;
							word.SetCustomValue(part);
						}
					}
					height += FinishLine(line, lines, size.Width, lineWidth, true);
					line = null;
				}
				if (line == null)
				{
					double lineHeight = word.GetComputedSize().Height + ContentMargin.Top;
					if (lines.Count > 0 && height + lineHeight > maxHeight)
						break;
					line = new FrameworkElementXaml
					{
						Height = lineHeight,
						FontName = word.FontName,
						FontSize = word.FontSize,
						IsTitleLine = IsTitle(item) ? 1 : 0
					};
					lineWidth = 0;
				}

				AddWord(line, word, spaceWidth);
				lineWidth += wordWidth + spaceWidth;

				if (IsParagraphEnd(item))
				{
					height += FinishLine(line, lines, size.Width, lineWidth, false);
					line = null;
				}
			}

			if (line != null)
			{
				FinishLine(line, lines, size.Width, lineWidth, false);
			}
			next = index;
			return lines;
		}

		private void AddWord(FrameworkElementXaml line, FrameworkElementXaml word, double spaceWidth)
		{
			word.Margin = new Thickness(0, ContentMargin.Top, spaceWidth, 0);
			line.Children.Add(word);
			line.Height = Math.Max(line.Height, word.GetComputedSize().Height + ContentMargin.Top);
		}

		/// <summary>
		/// Aligns the line and adds it; a full line of justified text spreads its words over the
		/// width. Returns the line's height.
		/// </summary>
		private double FinishLine(FrameworkElementXaml line, List<FrameworkElementXaml> lines, double width, double lineWidth, bool isFull)
		{
			if (line.IsTitleLine == 1)
			{
				line.HorizontalAlignment = HorizontalAlignment.Center;
			}
			else
			{
				line.HorizontalAlignment = HorizontalAlignment.Left;
				if (isFull && CurrentTextAlignment == TextAlignment.Justify && line.Children.Count > 1)
				{
					var last = line.Children[line.Children.Count - 1];
					double extra = (width - (lineWidth - last.Margin.Right)) / (line.Children.Count - 1);
					foreach (var word in line.Children.Take(line.Children.Count - 1))
						word.Margin = new Thickness(0, word.Margin.Top, word.Margin.Right + extra, 0);
				}
			}
			lines.Add(line);
			return line.Height;
		}

		private double SpaceWidth(FrameworkElementXaml word)
		{
			return Reader.Shared.StringMeasuring.StringMeasuringProcessor.Current.GetWordSize(word.FontName, word.FontSize, word.FontStyle, word.FontWeight, " ").Width;
		}

		/// <summary>
		/// A word of text with the font, size, weight, style and colour its marks give it; a note
		/// reference is a link.
		/// </summary>
		private FrameworkElementXaml CreateWord(ContentItem item)
		{
			var word = new FrameworkElementXaml
			{
				Type = typeof(TextBlock),
				Value = item.GetContent<string>(),
				FontName = Font.Source,
				FontSize = IsTitle(item) ? FontTitleSize : FontSize,
				FontWeight = IsTitle(item) ? FontWeights.Bold : FontWeights.Normal,
				FontStyle = ParsingUtilities.ContainsAttribute(FormattingType.Emphasis, item.Attributes) ? FontStyle.Italic : FontStyle.Normal,
				Foreground = ForegroundColor as SolidColorBrush,
				HorizontalAlignment = HorizontalAlignment.Left
			};
			foreach (var attribute in item.Attributes)
			{
				if (attribute.Type == FormattingType.FontWeight && attribute.Value is string)
				{
					word.FontWeight = new FontWeightConverter().ToFontWeight((string)attribute.Value);
				}
				else if (attribute.Type == FormattingType.Note && attribute.Value is string)
				{
					string href = (string)attribute.Value;
					int hash = href.IndexOf('#');
					word.IsLink = true;
					word.Tag = SerializeNoteItem(new NoteItem
					{
						SourceFile = hash > 0 ? href.Substring(0, hash) : "",
						NoteId = href.Substring(hash + 1),
						NoteIdText = word.Value
					});
				}
			}
			word.SetCustomValue(item);
			return word;
		}

		#endregion

		#region Content of lines

		public void SetImageContent(Image image, ContentItem item)
		{
			try
			{
				var bitmap = new BitmapImage();
				var stream = new MemoryStream(item.GetContent<MemoryStream>().ToArray());
				bitmap.SetSource(stream.AsRandomAccessStream());
				image.Source = bitmap;
			}
			catch (Exception)
			{
				// An image without content (or content that is no image) stays empty.
			}
		}

		public void FormatLink(TextBlock block, ContentItem item)
		{
			block.Foreground = new SolidColorBrush(Colors.RoyalBlue);
		}

		#endregion

		#region Footnotes

		private static string SerializeNoteItem(NoteItem note)
		{
			using (var writer = new StringWriter())
			{
				new XmlSerializer(typeof(NoteItem)).Serialize(writer, note);
				return writer.ToString();
			}
		}

		public NoteItem DeserializeNoteItem(string serialized)
		{
			using (var reader = new StringReader(serialized))
			{
				return (NoteItem)new XmlSerializer(typeof(NoteItem)).Deserialize(reader);
			}
		}

		/// <summary>
		/// A tap on a note reference finds the note's text in the book and reports the note.
		/// The tap goes on to the reader, which then turns no page.
		/// </summary>
		public void FootnoteTappedHandler(object sender, TappedRoutedEventArgs e)
		{
			var note = (sender as FrameworkElement).DataContext as NoteItem;
			if (note == null)
				return;
			var notes = formatProcessor.GetNotes(note.SourceFile, note.NoteId)
				.Concat(formatProcessor.Notes.Where(n => n.NoteId == note.NoteId));
			note.NoteText = string.Join(Environment.NewLine, notes.Select(n => n.NoteText));
			if (FootnoteActivated != null)
			{
				FootnoteActivated(note);
			}
		}

		public void LinkPointerEnteredHandler(object sender, PointerRoutedEventArgs e)
		{
			Window.Current.CoreWindow.PointerCursor = new CoreCursor(CoreCursorType.Hand, 0);
		}

		public void LinkPointerExitedHandler(object sender, PointerRoutedEventArgs e)
		{
			Window.Current.CoreWindow.PointerCursor = new CoreCursor(CoreCursorType.Arrow, 0);
		}

		#endregion

		public void OnLinePanelPointerPressed(object sender, PointerRoutedEventArgs e)
		{
			if (LinePanelPointerPressed != null)
			{
				LinePanelPointerPressed(sender, e);
			}
		}

		public void OnLinePanelPointerReleased(object sender, PointerRoutedEventArgs e)
		{
			if (LinePanelPointerReleased != null)
			{
				LinePanelPointerReleased(sender, e);
			}
		}
	}
}
