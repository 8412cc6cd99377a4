/*
 * Fills two pages of book text by laying out formatted paragraphs in a rich text block whose
 * overflow columns are each one line tall, so the number of columns counts the lines. OpenBook
 * builds the processor and starts parsing. When parsing completes, the content index is set and
 * CalculatePages runs. GetPage is then called twice, and both calls share the field h and the
 * processor's ContentIndex. The two paragraph lists are raised through PagesCalculated.
 */
using Nornelin.Common;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Functional.Processors;
using SharpDX.Direct2D1;
using System;
using System.Collections.Generic;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;

namespace Nornelin.Test {
	public sealed partial class TextMeasuringCalculatorTest:UserControl {
		private double h;
		private string filePath;
		private int startingIndex;
		private FormattingProcessor processor;
		private double height = 738.00d;

		public TextMeasuringCalculatorTest() {
			this.InitializeComponent();
			richTextBlock.FontFamily = Settings.ContentSettings.Instance.FontFamily;
			richTextBlock.FontSize = Settings.ContentSettings.Instance.FontSize;
			measureBlock.FontFamily = Settings.ContentSettings.Instance.FontFamily;
			measureBlock.FontSize = Settings.ContentSettings.Instance.FontSize;
			// Measuring measureBlock once, in a 100 by 100 box, fixes its DesiredSize, and
			// LineHeight reads that height as the size of one line.
			measureBlock.Measure(new Windows.Foundation.Size(100, 100));
			// Setting the columns to one line tall lets GetPage treat each child of
			// richTextColumns as a single line.
			richTextColumns.Height = this.LineHeight;
		}

		private double LineHeight {
			get {
				return measureBlock.DesiredSize.Height;
			}
		}

		private void TestClickHandler(object sender, RoutedEventArgs e) {
			this.CalculatePages();
		}

		public void OpenBook() {
			this.filePath = @"C:\Users\SampleUser\AppData\Local\Packages\00000000-0000-0000-0000-000000000000_placeholder\LocalState\Books\4fa1578fc01a4ceda0f9fe9f7a310215.fb2";
			var format = Utilities.FileUtilities.GetFormat(this.filePath);
			this.startingIndex = 0;
			this.processor = new FormattingProcessor(this.filePath, format, this.startingIndex);
			this.processor.ParsingCompleted += this.ParsingCompletedHandler;
			this.processor.BeginParsing();
		}

		private void ParsingCompletedHandler(object sender, EventArgs e) {
			// The first page starts at content item 2000, not at startingIndex.
			this.processor.ContentIndex = 2000;
			this.CalculatePages();
		}

		/// <summary>
		/// Both pages read from the same processor, so page2 goes on from the ContentIndex that
		/// page1 left behind.
		/// </summary>
		public void CalculatePages() {
			var page1 = this.GetPage();
			var page2 = this.GetPage();
			// The pages travel as the event's sender, an object array of two List<Paragraph>, and
			// the subscriber casts them back.
			this.OnPagesCalculated(new object[] { page1, page2 });
		}

		public event EventHandler PagesCalculated;
		private void OnPagesCalculated(object state) {
			if (PagesCalculated != null)
				PagesCalculated(state, EventArgs.Empty);
		}

		private List<Paragraph> GetPage() {
			bool overflow = false;
			var paragraphs = new List<Paragraph>();
			// h is a field and is reset at the start of each call, so every page starts empty.
			this.h = 0;
			// Each pass adds one formatted paragraph, until the measured height reaches the page
			// height or a paragraph has been trimmed for overflow.
			while (this.height > this.h && !overflow) {
				var paragraph = new Paragraph();
				this.richTextBlock.Blocks.Add(paragraph);
				paragraphs.Add(paragraph);
				var inlines = this.processor.GetFormattedParagraph(LogicalDirection.Forward);
				foreach (var inline in inlines) {
					var contentItem = inline.GetValue(FormattingProcessor.ContentItemProperty) as ContentItem;
					if (contentItem.ItemType != ContentType.LineBreak)
						paragraph.Inlines.Add(inline);
					// ContentIndex moves past every item, line breaks included, so the next
					// paragraph starts after the last one read.
					this.processor.ContentIndex = contentItem.Index + 1;
				}
				this.richTextBlock.UpdateLayout();
				// For example, with LineHeight 20, 37 children give h = 740, which exceeds 738, so
				// trimming starts.
				this.h = this.richTextColumns.Children.Count * this.LineHeight;
				if (this.h > this.height) {
					while (this.h > this.height) {
						var child = this.richTextColumns.Children[this.richTextColumns.Children.Count - 1];
						// Inlines whose offset reaches the start of the last overflow column are
						// dropped, from the end of the paragraph backwards; if none does, the last
						// inline is dropped.
						// The text is only trimmed, and nothing moves to the next page.
						var start = (child as RichTextBlockOverflow).ContentStart.Offset;
						int count = paragraph.Inlines.Count;
						for (int i = count - 1; i > -1; i--)
							if (paragraph.Inlines[i].ContentStart.Offset >= start)
								paragraph.Inlines.RemoveAt(i);
							else
								break;
						// If nothing was removed, dropping the last inline makes sure each pass
						// shrinks the paragraph; an empty paragraph stops the loop.
						if (paragraph.Inlines.Count == count) {
							if (count == 0)
								break;
							paragraph.Inlines.RemoveAt(count - 1);
						}
						this.richTextBlock.UpdateLayout();
						this.h = this.richTextColumns.Children.Count * this.LineHeight;
					}
					// The page ends here even though h now fits, so no later paragraph is tried.
					overflow = true;
				}
			}
			// Clearing detaches the paragraphs from richTextBlock, so the caller can add them to
			// other blocks.
			this.richTextBlock.Blocks.Clear();
			return paragraphs;
		}
	}
}
