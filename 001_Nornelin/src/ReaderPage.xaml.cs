/*
 * Lays a parsed FB2 book out across two rich-text columns. Loading the page creates a
 * FormattingProcessor and starts parsing. When parsing completes, and on each tap, MoveNext
 * refills both columns. FillPage pulls formatted paragraphs into a RichTextBlock until its linked
 * RichTextBlockOverflow reports content. GetNewIndex then maps the overflow's start offset back to
 * a content index. The processor's ContentIndex is the shared cursor, so each column and each
 * later page resumes at the first inline that did not fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Reader.Functional.Objects;
using Client.ELNONIX.Objects;
using Reader.Functional.Processors;
using Reader.Functional.Conversion;

namespace Nornelin
{
	/// <summary>
	/// A basic page that provides characteristics common to most applications.
	/// </summary>
	public sealed partial class ReaderPage : Common.LayoutAwarePage
	{
		public ReaderPage()
		{
			InitializeComponent();
			Loaded += ReaderPage_Loaded;
		}

		/// <summary>
		/// Holds the parsing state and the ContentIndex cursor that every fill reads and moves.
		/// </summary>
		private FormattingProcessor processor;

		private void ReaderPage_Loaded(object sender, RoutedEventArgs e)
		{
			processor = new FormattingProcessor("", Formats.FB2, 0);
			processor.ParsingCompleted += new EventHandler(processor_ParsingCompleted);
			processor.BeginParsing();
		}

		protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
		{
		}

		/// <summary>
		/// Each column gets half the grid width, minus rBlock's margins; for example, a 1366-wide
		/// grid with 20-pixel margins gives 683 - 40 = 643.
		/// </summary>
		private Size MeasureSize
		{
			get
			{
				return new Size(
					readerGrid.RenderSize.Width / 2 - rBlock.Margin.Left - rBlock.Margin.Right,
					readerGrid.RenderSize.Height - rBlock.Margin.Top - rBlock.Margin.Bottom
				);
			}
		}

		private void processor_ParsingCompleted(object sender, EventArgs e)
		{
			MoveNext();
		}

		private void MoveNext()
		{
			// The second column starts from the index the first fill left behind.
			FillPage(rBlock, secondPage);
			FillPage(rBlock2, secondPage2);
		}

		private async Task<List<Inline>> GetParagraph(LogicalDirection direction)
		{
			return processor.GetFormattedParagraph(LogicalDirection.Forward);
		}

		private async void FillPage(RichTextBlock textBlock, RichTextBlockOverflow overflow)
		{
			// Only the advances made during the loop and the final remap change the cursor.
			int currentIndex = processor.ContentIndex;
			Size textSize = MeasureSize;
			textBlock.Blocks.Clear();
			// Overflow content means the last paragraph spilled past the column, so the loop
			// stops.
			while (overflow.HasOverflowContent == false)
			{
				var lines = await GetParagraph(LogicalDirection.Forward);
				if (lines == null || lines.Count == 0)
					break;
				var content = new List<Inline>();
				content.AddRange(lines);
                Paragraph block = new Paragraph();
                textBlock.Blocks.Add(block);
				foreach (Inline inline in content)
				{
					ContentItem item = inline.GetValue(FormattingProcessor.ContentItemProperty) as ContentItem;
					// Title words center the whole paragraph. A title's first word also gets a
					// line break before it, tagged as a Paragraph item with the same index.
					if (ParsingUtilities.ContainsAttribute(FormattingType.Title, item.Attributes) || ParsingUtilities.ContainsAttribute(FormattingType.TitleStarts, item.Attributes))
					{
						if (ParsingUtilities.ContainsAttribute(FormattingType.TitleStarts, item.Attributes))
						{
							LineBreak spacer = new LineBreak();
							spacer.SetValue(FormattingProcessor.ContentItemProperty, new ContentItem() { Index = item.Index, ItemType = ContentType.Paragraph });
							block.Inlines.Add(spacer);
						}
						block.TextAlignment = TextAlignment.Center;
					}
                    block.Inlines.Add(inline);
					// Moves the cursor past each inline as it is added, so the next request
					// continues after it.
					processor.ContentIndex = item.Index + 1;
				}
                // Measuring both controls updates HasOverflowContent for the loop test.
                textBlock.Measure(textSize);
				overflow.Measure(textSize);
			}
			UpdateLayout();

            // Pulls the cursor back from the end of the last added paragraph to the first inline
            // shown in the overflow.
            processor.ContentIndex = GetNewIndex(overflow);
			int newIndex = processor.ContentIndex;
		}

		/// <summary>
		/// Finds the paragraph that contains the overflow's start offset and returns the
		/// index of the inline at that offset. If nothing matches, it keeps the current
		/// ContentIndex.
		/// </summary>
		private int GetNewIndex(RichTextBlockOverflow overflow)
		{
			int start = overflow.ContentStart.Offset;
			foreach (Paragraph block in overflow.ContentSource.Blocks)
			{
				// Only the paragraph whose range holds the overflow's start offset is searched.
				if (block.ElementStart.Offset <= start && block.ElementEnd.Offset >= start)
				{
					// An inline matches when its content range or its element range includes the
					// offset.
					var firstInline = from inline in block.Inlines where ((inline.ContentStart.Offset <= start && inline.ContentEnd.Offset >= start) || (inline.ElementStart.Offset <= start && inline.ElementEnd.Offset >= start)) select inline;
					if (firstInline.Count() > 0)
					{
						ContentItem item = firstInline.First().GetValue(FormattingProcessor.ContentItemProperty) as ContentItem;
						return item.Index;
					}
					else
					{
						// When the offset lies past the paragraph's last inline, resumes at the
						// index after that inline.
						if (block.Inlines.Last().ContentEnd.Offset < start)
						{
							ContentItem item = block.Inlines.Last().GetValue(FormattingProcessor.ContentItemProperty) as ContentItem;
							return item.Index + 1;
						}
					}
				}
			}
			// With no match, the cursor set during filling is kept.
			return processor.ContentIndex;
		}

		private void NextPageTapHandler(object sender, TappedRoutedEventArgs e)
		{
			MoveNext();
		}
	}
}
