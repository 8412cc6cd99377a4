/*
 * Opens a book through a FormattingProcessor and turns the page data it lays out into live XAML
 * pages, then draws and keeps up reading highlights on those pages. ChangePageContent asks the
 * processor for a page that fits MeasureSize and stores the result on the panel. AddLines then
 * rebuilds the panel as a page Grid that holds a line container, with one Grid per line and one
 * column per element. Highlights are HighlightVisual elements inserted at the front of the page
 * Grid, placed from line heights and column widths, and tied to ContentItems through
 * HighlightAnchorIndex. The processor is null until OpenBook assigns it, and ChangeSize must run
 * before paging because MeasureSize is derived from the stored size.
 */
using Nornelin.Controls.PageFlipping;
using Reader.Functional.Processors;
using Reader.Shared.Objects;
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using System.Linq;
using Client.ELNONIX.Objects;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Windows.UI.Xaml.Media;
using Nornelin.Highlights;
using Nornelin.Utilities;
using System.Runtime.CompilerServices;
using Windows.UI.Xaml.Input;
using Windows.Storage;
using System.IO;

namespace Nornelin.Controls.Curl
{
	public sealed partial class ContentCalculator : UserControl
	{

		/// <summary>
		/// Plain pair of start and end indexes; only its two properties are defined here.
		/// </summary>
		public class PageData
		{
			public int EndIndex { get; set; }
			public int StartIndex { get; set; }
		}

		/// <summary>
		/// Assigned only by OpenBook after its await completes, so members that dereference it need
		/// the book to be opened first.
		/// </summary>
		private FormattingProcessor processor;
		private string filePath;
		private int startingIndex;
		private BookInfo bookInfo;
		/// <summary>
		/// Holds half the width passed to ChangeSize and the full height; it is a zero size until
		/// ChangeSize is called.
		/// </summary>
		private Size measureSize;
		/// <summary>
		/// Set once by InitializeContent so that a repeated parsing completion does nothing
		/// further.
		/// </summary>
		private bool contentInitialized;

		public event EventHandler ParsingCompleted;

		/// <summary>
		/// Subtracted from measureSize by MeasureSize; for example a stored 400 x 600 leaves 400 -
		/// 55 - 55 = 290 by 600 - 50 - 50 = 500.
		/// </summary>
		Thickness itemMargin = new Thickness(55.0, 50.0, 55.0, 50.0);

		public ContentCalculator()
		{
			this.InitializeComponent();
		}

		public event EventHandler<StackPanel> PageUpdated;

		/// <summary>
		/// Raised after CopyPage or ChangePageContent has rebuilt a page's children.
		/// </summary>
		private void OnPageUpdated(StackPanel page)
		{
			if (PageUpdated != null)
			{
				PageUpdated(this, page);
			}
		}

		/// <summary>
		/// Gets formatting processor containing all book source.
		/// </summary>
		public FormattingProcessor Processor
		{
			get { return processor; }
		}

		/// <summary>
		/// Updates current processor margins.
		/// Call this method after any of the content-related settings
		/// have changed.
		/// </summary>
		public void UpdateSettings()
		{
			// Only the top margin is set, equal to the font line height; the other sides are zero.
			processor.ContentMargin = new Thickness(0, Settings.ContentSettings.Instance.FontLineHeight, 0, 0);
		}

		private void OnParsingCompleted()
		{
			if (ParsingCompleted != null)
			{
				ParsingCompleted(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets opened book info.
		/// Null if the book was not opened yet.
		/// </summary>
		public BookInfo BookInfo
		{
			get { return bookInfo; }
		}

		#region Index / LocalStates

		/// <summary>
		/// Gets the index of the file from local application state
		/// Preparation for a feature of remembering the last page.
		/// </summary>
		/// <returns></returns>
		private int GetCurrentIndexFromLocalState()
		{
			// The stored value is cast straight to int, so a value of another type under this key
			// throws; a book with no stored key starts at index 0.
			if (ApplicationData.Current.LocalSettings.Values.ContainsKey(IndexKey))
			{
				return (int)ApplicationData.Current.LocalSettings.Values[IndexKey];
			}
			return 0;
		}

		private string IndexKey
		{
			get
			{
				// The key uses the file name without folder or extension, so "C:\books\tale.epub"
				// gives "index_key_tale", and same-named books in different folders share one key.
				return "index_key_" + Path.GetFileNameWithoutExtension(filePath);
			}
		}

		#endregion

		#region BookOpenning

		/// <summary>
		/// Occurs when updated BookInfo arrives.
		/// </summary>
		public event EventHandler BookInfoUpdated;

		/// <summary>
		/// Invokes BookInfoUpdated event.
		/// </summary>
		private void OnBookInfoUpdated()
		{
			if (BookInfoUpdated != null)
			{
				BookInfoUpdated(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Being async void, the method returns to the caller at the first await, which cannot wait
		/// for it; the processor only exists once BookInfoManager.Get has finished.
		/// </summary>
		public async void OpenBook(string filePath)
		{
			this.filePath = filePath;
			bookInfo = await new BookInfoManager().Get(filePath);
			// Raised before the processor is created, so handlers can read BookInfo but not
			// Processor.
			OnBookInfoUpdated();

			var fileFormat = FileUtilities.GetFormat(filePath);
			// Must follow the assignment of filePath, because IndexKey is built from it.
			startingIndex = GetCurrentIndexFromLocalState();
			processor = new FormattingProcessor(filePath, fileFormat, startingIndex);
			// Both handlers are subscribed before BeginParsing is called, so the events that
			// parsing raises can reach them.
			processor.ParsingCompleted += ParsingCompletedHandler;
			processor.FootnoteActivated += FootnoteActivatedHandler;
			processor.BeginParsing();
		}

		#endregion

		public event FormattingProcessor.FootnoteActivatedHandler FootnoteActivated;

		private void OnFootnoteActivated(NoteItem footnote)
		{
			if (FootnoteActivated != null)
			{
				FootnoteActivated(footnote);
			}
		}

		/// <summary>
		/// Forwards the processor's footnote event to this control's own FootnoteActivated
		/// subscribers.
		/// </summary>
		private void FootnoteActivatedHandler(NoteItem footnoteId)
		{
			OnFootnoteActivated(footnoteId);
		}

		private void ParsingCompletedHandler(object sender, EventArgs e)
		{
			// Content is marked initialized before subscribers hear that parsing completed.
			InitializeContent();
			OnParsingCompleted();
		}

		/// <summary>
		/// Changes the size of the receiver's page viewing area.
		/// </summary>
		/// <param name="newWidth"></param>
		/// <param name="newHeight"></param>
		public void ChangeSize(double newWidth, double newHeight)
		{
			// Only half the width is kept, so a page is measured against half the given area; 1600
			// x 900 is stored as 800 x 900.
			measureSize.Width = newWidth / 2d;
			measureSize.Height = newHeight;
		}

		/// <summary>
		/// Gets or sets the index of the current position in the book source
		/// that is located on the first line in the current page.
		/// </summary>
		public int ContentIndex
		{
			get { return processor.ContentIndex; }
			set { processor.ContentIndex = value; }
		}

		/// <summary>
		/// Gets or sets the height of the line.
		/// </summary>
		public double LineHeight
		{
			get; set;
		}

		/// <summary>
		/// Copies page content from source StackPanel to target StackPanel.
		/// </summary>
		/// <param name="source">Source page</param>
		/// <param name="target">Target page</param>
		public void CopyPage(StackPanel source, StackPanel target)
		{
			// ChangePageContent stores the FormattingInfo on the page, and the target is rebuilt
			// from its PageLines rather than by moving elements.
			var info = source.GetValue(FlippingProperties.AdditionalInfoProperty) as FormattingInfo;

			// The stored value is copied even when it is not a FormattingInfo, so both pages then
			// refer to the same object.
			target.SetValue(FlippingProperties.AdditionalInfoProperty, source.GetValue(FlippingProperties.AdditionalInfoProperty));

			if (info != null)
			{
				AddLines(target, info.PageLines);
			}
			else
			{
				// A source with no FormattingInfo leaves the target with no children.
				target.Children.Clear();
			}

			OnPageUpdated(target);
		}

		/// <summary>
		/// Copies alignment and size; the two processor attached values are copied only when the
		/// source has a non-null value, so otherwise the target keeps its own.
		/// </summary>
		private void GetLinePanelPropertiesCopied(StackPanel linePanelSrc, StackPanel linePanelTrgt)
		{
			linePanelTrgt.HorizontalAlignment = linePanelSrc.HorizontalAlignment;
			linePanelTrgt.Width = linePanelSrc.Width;
			linePanelTrgt.Height = linePanelSrc.Height;
			object endWidthHyphen = linePanelSrc.GetValue(FormattingProcessor.EndsWidthHyphenProperty);
			if (endWidthHyphen != null)
			{
				linePanelTrgt.SetValue(FormattingProcessor.EndsWidthHyphenProperty, endWidthHyphen);
			}
			object isTitleLine = linePanelSrc.GetValue(FormattingProcessor.IsTitleLineProperty);
			if (isTitleLine != null)
			{
				linePanelTrgt.SetValue(FormattingProcessor.IsTitleLineProperty, isTitleLine);
			}
		}

		/// <summary>
		/// Copies the visual properties of one text block to another; when the data context is a
		/// NoteItem, the processor also formats the target as a link for the given item.
		/// </summary>
		private void GetTextblockCopied(TextBlock sourceBlock, TextBlock targetBlock, ContentItem item)
		{
			targetBlock.Text = sourceBlock.Text;
			targetBlock.TextAlignment = sourceBlock.TextAlignment;
			targetBlock.Margin = sourceBlock.Margin;
			targetBlock.Foreground = sourceBlock.Foreground;
			targetBlock.FontFamily = sourceBlock.FontFamily;
			targetBlock.Padding = sourceBlock.Padding;
			targetBlock.FontSize = sourceBlock.FontSize;
			targetBlock.FontStyle = sourceBlock.FontStyle;
			targetBlock.FontWeight = sourceBlock.FontWeight;
			targetBlock.DataContext = sourceBlock.DataContext;
			targetBlock.Width = sourceBlock.Width;
			targetBlock.Height = sourceBlock.Height;
			targetBlock.VerticalAlignment = sourceBlock.VerticalAlignment;

			if (targetBlock.DataContext != null && targetBlock.DataContext is NoteItem)
			{
				processor.FormatLink(targetBlock, item);
			}
		}

		/// <summary>
		/// Initializes content.
		/// </summary>
		private void InitializeContent()
		{
			// Only the first call sets the flag; later calls return at once.
			if (contentInitialized)
			{
				return;
			}
			contentInitialized = true;
		}

		/// <summary>
		/// Size of the rendering area for one page.
		/// </summary>
		private Size MeasureSize
		{
			get
			{
				// The stored half-width and height minus itemMargin on each side; for example 800
				// x 900 gives 690 x 800.
				return new Size(measureSize.Width - itemMargin.Left - itemMargin.Right, measureSize.Height - itemMargin.Top - itemMargin.Bottom);
			}
		}

		/// <summary>
		/// Changes the page content basing on the page below or above it.
		/// </summary>
		/// <param name="pagePanel">Page whose content will be changed</param>
		/// <param name="direction">Position of the page relatively to the rest of the content</param>
		/// <param name="precedingPageInfo">Formatting info taken from the opposite page, can be set to null value</param>
		public void ChangePageContent(StackPanel pagePanel, LogicalDirection direction, FormattingInfo precedingPageInfo)
		{
			// A preceding page with an empty line list counts as no preceding page, so the
			// processor gets null; a null PageLines is passed on unchanged.
			if (precedingPageInfo != null && precedingPageInfo.PageLines != null)
				precedingPageInfo = precedingPageInfo.PageLines.Count == 0 ? null : precedingPageInfo;

			// The processor lays out the page that lies in the given direction within MeasureSize,
			// following the current hyphenation setting.
			FormattingInfo info = processor.GetPage(MeasureSize, direction, precedingPageInfo, Settings.ContentSettings.Instance.HyphenationIsEnabled);
			// Stored on the panel so that CopyPage can later rebuild another page from the same
			// info.
			pagePanel.SetValue(FlippingProperties.AdditionalInfoProperty, info);

			AddLines(pagePanel, info.PageLines);

			OnPageUpdated(pagePanel);

		}


		/// <summary>
		/// Registers pointer events of each line.
		/// </summary>
		/// <param name="pagePanel"></param>
		private void BindEvents(StackPanel pagePanel)
		{
			// Every child of the page is cast to StackPanel and every child of a line to
			// FrameworkElement; the foreach casts throw for any other element type.
			foreach (StackPanel line in pagePanel.Children)
			{
				line.PointerPressed += LinePointerPressedHandler;
				line.PointerReleased += LinePointerReleasedHandler;

				foreach (FrameworkElement block in line.Children)
				{
					if (block is Image)
					{
						// Image tags take the form "image_" followed by digits; int.Parse throws
						// if the rest is not a number.
						int index = int.Parse(((string)block.Tag).Replace("image_", ""));
					}
					else if (block is TextBlock && (block.Tag as string).IndexOf("link_") > -1)
					{
						string linkString = block.DataContext as string;
						NoteItem link = Processor.DeserializeNoteItem(linkString);
						block.DataContext = link;
						block.Tapped += Processor.FootnoteTappedHandler;
						block.PointerEntered += Processor.LinkPointerEnteredHandler;
						block.PointerExited += Processor.LinkPointerExitedHandler;
					}
				}
			}
		}

		/// <summary>
		/// Hands line pointer releases to the processor.
		/// </summary>
		private void LinePointerReleasedHandler(object sender, PointerRoutedEventArgs e)
		{
			Processor.OnLinePanelPointerReleased(sender, e);
		}

		/// <summary>
		/// Hands line pointer presses to the processor.
		/// </summary>
		private void LinePointerPressedHandler(object sender, PointerRoutedEventArgs e)
		{
			Processor.OnLinePanelPointerPressed(sender, e);
		}

		/// <summary>
		/// Builds the tree pagePanel &gt; page Grid &gt; line container StackPanel &gt; one Grid
		/// per line. Highlight visuals are later inserted at index 0 of the page Grid, so the
		/// container stays its last child, which SetVisualPosition depends on.
		/// </summary>
		private void AddLines(StackPanel pagePanel, List<FrameworkElementXaml> lines)
		{
			pagePanel.Children.Clear();
			var stackPanel = new StackPanel();
			var grid = new Grid();
			grid.Children.Add(stackPanel);
			pagePanel.Children.Add(grid);
			// Reached through the tree, this is the same StackPanel added to the grid just above.
			var container = ((pagePanel.Children[0] as Grid).Children[0] as StackPanel);
			container.VerticalAlignment = VerticalAlignment.Top;
			container.Children.Clear();

			// Only pages whose name starts with "stp3" get a bitmap cache on their line container.
			if (pagePanel.Name.StartsWith("stp3"))
			{
				container.CacheMode = new BitmapCache();
			}
			// lineIndex counts the same as lineCount and is passed to highlights as the row of the
			// line inside the container.
			int lineIndex = 0;
			for (int lineCount = 0; lineCount < lines.Count; lineCount++)
			{

				Grid linePanel = new Grid();
				// SetVisualPosition adds up these line heights to find a highlight's vertical
				// offset.
				linePanel.Height = lines[lineCount].Height;
				linePanel.PointerPressed += LinePointerPressedHandler;
				linePanel.PointerReleased += LinePointerReleasedHandler;

				container.Children.Add(linePanel);
				linePanel.VerticalAlignment = VerticalAlignment.Top;

				// An empty line gets one space block in the line's font, so it still gets a column
				// and a TextBlock. The block goes into the shared list, so a later rebuild from
				// the same info finds one child and adds no second.
				if (lines[lineCount].Children.Count == 0)
				{
					var emptyBlock = new FrameworkElementXaml() { Value = " ", FontSize = lines[lineCount].FontSize, FontName = lines[lineCount].FontName, Type = typeof(TextBlock) };
					lines[lineCount].Children.Add(emptyBlock);
				}

				int wordCount = 0;
				HighlightVisual visual = null;
				linePanel.HorizontalAlignment = lines[lineCount].HorizontalAlignment;
				for (int x = 0; x < lines[lineCount].Children.Count; x++)
				{
					// Each element gets its own column, and x is both the column and the element's
					// position in the line.
					linePanel.ColumnDefinitions.Add(new ColumnDefinition());
					FrameworkElementXaml fElemXaml = lines[lineCount].Children[x];
					// Uses the element's own ContentItem, or a new default ContentItem when it has
					// none.
					ContentItem cnt = fElemXaml.GetCustomValueOrDefault(new ContentItem());
					if (fElemXaml.Type == typeof(Image))
					{
						Image img = new Image();
						img.Width = fElemXaml.Width;
						img.Height = fElemXaml.Height;
						// Attached so that AddHighlight can later read the item back from the
						// element.
						img.SetValue(FormattingProcessor.ContentItemProperty, cnt);
						Processor.SetImageContent(img, cnt);
						linePanel.Children.Add(img);
						img.SetValue(Grid.ColumnProperty, x);

					}
					else if (fElemXaml.Type == typeof(TextBlock))
					{
						TextBlock textBlock = new TextBlock();
						linePanel.Children.Add(textBlock);
						textBlock.SetValue(FormattingProcessor.ContentItemProperty, cnt);
						textBlock.Foreground = (Brush)fElemXaml.Foreground;
						textBlock.FontFamily = new FontFamily(fElemXaml.FontName);
						textBlock.FontSize = fElemXaml.FontSize;
						textBlock.FontWeight = fElemXaml.FontWeight;
						// The block keeps only its vertical margin; the horizontal margins are
						// added to the column width instead.
						textBlock.Margin = new Thickness(0, fElemXaml.Margin.Top, 0, fElemXaml.Margin.Bottom);
						// Column width is the measured text width plus the side margins; for
						// example 40 + 3 + 2 gives a 45 column.
						linePanel.ColumnDefinitions[x].Width = new GridLength(fElemXaml.GetComputedSize().Width + fElemXaml.Margin.Left + fElemXaml.Margin.Right);
						textBlock.Text = fElemXaml.Value;
						textBlock.VerticalAlignment = VerticalAlignment.Top;
						textBlock.HorizontalAlignment = fElemXaml.HorizontalAlignment;

						// For a link element, Tag holds the serialized NoteItem.
						if (fElemXaml.IsLink)
						{
							NoteItem link = Processor.DeserializeNoteItem(fElemXaml.Tag);
							textBlock.DataContext = link;
							textBlock.Tapped += Processor.FootnoteTappedHandler;
							textBlock.PointerEntered += Processor.LinkPointerEnteredHandler;
							textBlock.PointerExited += Processor.LinkPointerExitedHandler;
						}

						textBlock.SetValue(Grid.ColumnProperty, x);

						// An item that is already highlighted joins a visual. Because visual lives
						// for the whole line, neighbouring columns with the same anchor share one
						// visual; for example columns 2, 3 and 4 with anchor 7 give one visual
						// with BlockIndexes 2, 3, 4.
						if (cnt.HighlightAnchorIndex > -1)
						{
							visual = AddWordsToHighlight(linePanel, x, cnt, visual, lineIndex);
						}
					}
					wordCount++;
				}
				lineIndex++;
			}

			// Placement runs only after all lines exist, because it needs every line height and
			// column width; container.Parent is the page Grid.
			PositionHighlights(container.Parent as Grid);
		}

		/// <summary>
		/// Marks each block's ContentItem with the anchor and color, groups the blocks into visuals
		/// per line, and repeats the same line and column indexes on the page at Third/Previous
		/// when that page has content.
		/// </summary>
		public void AddHighlight(List<TextBlock> highlightedBlocks, BookMark highlightData)
		{
			HighlightVisual lastVisualUp = null;
			HighlightVisual lastVisualDwn = null;
			Grid activeLineGrid = null;
			UIElement nextDownLine = null;
			Grid activePageDwn = null;

			StackPanel nextPage = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Previous);

			foreach (var block in highlightedBlocks)
			{
				var contentItem = block.GetValue(FormattingProcessor.ContentItemProperty) as ContentItem;
				contentItem.HighlightAnchorIndex = highlightData.AnchorIndex;
				contentItem.HighlightColor = highlightData.Color;

				Grid blockParent = block.Parent as Grid;
				// Blocks are expected to come grouped by line; a line met again after another one
				// gets a fresh visual.
				if (activeLineGrid == null || !activeLineGrid.Equals(blockParent))
				{
					// new line grid so reset these
					activeLineGrid = blockParent;
					lastVisualUp = null;
					lastVisualDwn = null;
				}

				// The child index is used as the column, which holds while each column has exactly
				// one child, as AddLines builds them.
				int colMatch = activeLineGrid.Children.IndexOf(block);
				int lineMatch = (activeLineGrid.Parent as StackPanel).Children.IndexOf(activeLineGrid);

				lastVisualUp = AddWordsToHighlight(activeLineGrid, colMatch, contentItem, lastVisualUp, lineMatch);

				// The second page's line container is the last child of its page Grid; a line
				// index past its line count is skipped.
				if (activePageDwn != null || nextPage.Children.Count > 0)
				{
					if (activePageDwn == null)
						activePageDwn = (nextPage.Children[0] as Grid);
					StackPanel container = activePageDwn.Children[activePageDwn.Children.Count - 1] as StackPanel;
					if (container.Children.Count > lineMatch)
					{
						nextDownLine = container.Children[lineMatch];
						if (nextDownLine != null)
							lastVisualDwn = AddWordsToHighlight(nextDownLine as Grid, colMatch, contentItem, lastVisualDwn, lineMatch);
					}
				}
			}
			// Both page grids are placed again after all blocks are added; this page's grid is
			// found through the first block's parent chain.
			if (highlightedBlocks.Count > 0)
			{
				PositionHighlights(((highlightedBlocks[0].Parent as Grid).Parent as StackPanel).Parent as Grid);
				if (activePageDwn != null)
					PositionHighlights(activePageDwn);
			}

			// Puts the color of the last visual onto every loaded content item that has that
			// visual's anchor.
			UpdateHighLightsInContentItems(lastVisualUp);
		}

		/// <summary>
		/// Adds block to highlight and updates span and position.
		/// </summary>
		/// <param name="line">Line where block is in. Position in grid</param>
		/// <param name="wordIndexInLine">Column of the block in the line</param>
		public HighlightVisual AddWordsToHighlight(Grid line, int wordIndexInLine, ContentItem cnt, HighlightVisual visual, int lineIndex)
		{
			// A new visual starts when there is none or the anchor changes; otherwise the column
			// is added to the current one, and LineIndex is set on every call.
			if (visual == null || visual.AnchorIndex != cnt.HighlightAnchorIndex)
			{
				visual = CreateNewHighlightVisual(cnt, line);
			}
			visual.BlockIndexes.Add(wordIndexInLine);
			visual.LineIndex = lineIndex;
			return visual;
		}

		/// <summary>
		/// A new visual for the highlight of the given item, in the page grid that holds the line,
		/// before its line container, which stays the grid's last child.
		/// </summary>
		private HighlightVisual CreateNewHighlightVisual(ContentItem cnt, Grid line)
		{
			// The visual is aligned to the top left so that its translate transform alone sets its
			// position.
			var visual = new HighlightVisual
			{
				AnchorIndex = cnt.HighlightAnchorIndex,
				Color = cnt.HighlightColor,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top
			};
			visual.Tapped += HighlightTapHandler;
			Grid pageGrid = (line.Parent as StackPanel).Parent as Grid;
			pageGrid.Children.Insert(0, visual);
			return visual;
		}

		/// <summary>
		/// The index just before the first item of the page shown; the reader sets it as it turns.
		/// </summary>
		public int PageStartIndex { get; set; }

		/// <summary>
		/// The number of the page shown, counted from its first item.
		/// </summary>
		public int LastDocumentPage
		{
			// Passes the index after PageStartIndex, with the total item count, to the page
			// conversion.
			get { return ContentNavigationUtilities.PageStartIndexToPage(PageStartIndex + 1, processor.ContentItems.Count); }
		}

		/// <summary>
		/// Occures when a user taps highlight visual.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HighlightTapHandler(object sender, TappedRoutedEventArgs e)
		{
			OnHighlightTap(sender);
		}

		public event EventHandler HighlightTap;
		private void OnHighlightTap(object sender)
		{
			if (HighlightTap != null)
			{
				HighlightTap(sender, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Formatting to all visuals in the parent grid.
		/// </summary>
		/// <param name="highlightsParent"></param>
		private void PositionHighlights(Grid highlightsParent)
		{
			// Every child of the grid is checked; only HighlightVisuals are placed.
			foreach (UIElement element in highlightsParent.Children)
			{
				if (element is HighlightVisual)
				{
					SetVisualPosition(element as HighlightVisual);
				}
			}
		}

		/// <summary>
		/// Gets additional left margin of highlight visual based on horizontal alighment of line grid.
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		private double GetHighlightAdditionalLeftMargin(Grid line)
		{
			// Only centered lines are shifted, by half the unused width; for example a width of
			// 290 with columns adding up to 190 gives 50.
			if (line.HorizontalAlignment != HorizontalAlignment.Center)
			{
				return 0;
			}
			else
			{
				double width = line.ColumnDefinitions.Sum(column => column.Width.Value);
				return (MeasureSize.Width - width) / 2d;
			}
		}

		private void SetVisualPosition(HighlightVisual visual)
		{

			// The visual's parent is the page Grid, and its last child is the line container,
			// because visuals are always inserted at index 0.
			Grid parentLine = visual.Parent as Grid;
			StackPanel page = parentLine.Children[parentLine.Children.Count - 1] as StackPanel;
			double ytop = page.Margin.Top;


			//y Pos is in total tex upper
			for (int i = 0; i < visual.LineIndex; i++)
			{
				Grid line = page.Children[i] as Grid;
				ytop += line.Height;
			}

			double xlft = page.Margin.Left;
			Grid curLine = page.Children[visual.LineIndex] as Grid;

			//x pos left is in total text left
			xlft += GetHighlightAdditionalLeftMargin(curLine);
			// x is the container's left margin, plus any centering shift, plus the widths of the
			// columns before the first block; a column index that is missing is skipped through
			// the catch.
			for (int col = 0; col < visual.BlockIndexes[0]; col++)
			{
				try
				{
					xlft += curLine.ColumnDefinitions[col].Width.Value;
				}
				catch (Exception) { }
			}

			double width = 0;
			// The width spans from the first to the last block index inclusive, so any columns
			// between them count as well.
			for (int col = visual.BlockIndexes[0]; col <= visual.BlockIndexes[visual.BlockIndexes.Count - 1]; col++)
			{
				try
				{
					width += curLine.ColumnDefinitions[col].Width.Value;
				}
				catch (Exception) { }
			}

			// HighlightVisual's RenderTransform must be a TransformGroup whose first child is a
			// TranslateTransform.
			TranslateTransform tt = (visual.RenderTransform as TransformGroup).Children[0] as TranslateTransform;
			tt.X = xlft;
			tt.Y = ytop;
			// The visual is drawn 2 units taller than its line.
			visual.Height = curLine.Height + 2d;
			visual.Width = width;
		}

		/// <summary>
		/// Only the loaded range, LoadedFrom to LoadedTo inclusive, is scanned; a match is reset to
		/// an empty color and anchor -1, which AddLines treats as not highlighted.
		/// </summary>
		private void ClearHighlightsFromContentItems(int[] anchorIndexes)
		{
			for (int index = Processor.ContentItems.LoadedFrom; index <= Processor.ContentItems.LoadedTo; index++)
			{
				foreach (var AnchorIndex in anchorIndexes)
				{

					ContentItem cnt = Processor.ContentItems[index];
					if (cnt.HighlightAnchorIndex.Equals(AnchorIndex))
					{
						cnt.HighlightColor = "";
						cnt.HighlightAnchorIndex = -1;
					}
				}
			}
		}

		/// <summary>
		/// Only the color is changed; the anchor stays as it is.
		/// </summary>
		private void UpdateHighLightsInContentItems(HighlightVisual visual)
		{
			for (int index = Processor.ContentItems.LoadedFrom; index <= Processor.ContentItems.LoadedTo; index++)
			{
				ContentItem cnt = Processor.ContentItems[index];
				if (cnt.HighlightAnchorIndex.Equals(visual.AnchorIndex))
				{
					cnt.HighlightColor = visual.Color;
				}
			}
		}

		public void RemoveHighlight(HighlightVisual visual)
		{
			ClearHighlightsFromContentItems(new int[] { visual.AnchorIndex });

			// A page holds its grid as the first child; one left empty since the pages were cleared
			// gives null. The First and Second types are checked at the previous, current and next positions.
			var curCurrent = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Current).Children.FirstOrDefault() as Grid;
			var prevCurrent = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Previous).Children.FirstOrDefault() as Grid;
			var nextCurrent = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Next).Children.FirstOrDefault() as Grid;
			var curacceptNext = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Current).Children.FirstOrDefault() as Grid;
			var prevacceptNext = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Previous).Children.FirstOrDefault() as Grid;
			var nextacceptNext = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Next).Children.FirstOrDefault() as Grid;
			RemoveHighlightFromLoadedPages(new int[] { visual.AnchorIndex }, new Grid[] { curCurrent, prevCurrent, nextCurrent, curacceptNext, prevacceptNext, nextacceptNext });
		}

		/// <summary>
		/// Clears the content items, then removes matching visuals from the First pages at three
		/// positions and the Third current page.
		/// </summary>
		public void RemoveHighlights(int[] anchorIndexes)
		{
			ClearHighlightsFromContentItems(anchorIndexes);
			var curCurrent = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Current).Children.FirstOrDefault() as Grid;
			var curPfirst = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Current).Children.FirstOrDefault() as Grid;
			var prevCurrent = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Previous).Children.FirstOrDefault() as Grid;
			var nextCurrent = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Next).Children.FirstOrDefault() as Grid;
			RemoveHighlightFromLoadedPages(anchorIndexes, new Grid[] { curCurrent, curPfirst, prevCurrent, nextCurrent });
		}

		/// <summary>
		/// Matches are gathered first and removed afterwards, so Children is not changed while it
		/// is being indexed; a visual collected twice through duplicate anchors gets -1 from
		/// IndexOf the second time and is skipped.
		/// </summary>
		private void RemoveHighlightFromLoadedPages(int[] anchorIndexes, Grid[] pageGrids)
		{
			foreach (var containerGrid in pageGrids)
			{
				if (containerGrid != null)
				{
					List<HighlightVisual> visualsToRemove = new List<HighlightVisual>();
					foreach (var anchorIndex in anchorIndexes)
					{
						for (int i = 0; i < containerGrid.Children.Count; i++)
						{
							UIElement element = containerGrid.Children[i];
							if (element is HighlightVisual)
							{
								if ((element as HighlightVisual).AnchorIndex.Equals(anchorIndex))
								{
									visualsToRemove.Add(element as HighlightVisual);
								}
							}
						}
					}
					foreach (HighlightVisual visualToRemove in visualsToRemove)
					{
						int index = containerGrid.Children.IndexOf(visualToRemove);
						if (index > -1)
						{
							containerGrid.Children.RemoveAt(index);
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the content items first, then recolors the visuals with the same anchor in the
		/// visual's own grid and in the Third current page grid.
		/// </summary>
		public void UpdateHighlight(HighlightVisual visual)
		{
			UpdateHighLightsInContentItems(visual);
			Grid curCurrent = visual.Parent as Grid;
			Grid curPfirst = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Current).Children.FirstOrDefault() as Grid;
			foreach (var containerGrid in new Grid[] { curCurrent, curPfirst })
			{
				if (containerGrid != null)
				{
					for (int i = 0; i < containerGrid.Children.Count; i++)
					{
						UIElement element = containerGrid.Children[i];
						if (element is HighlightVisual)
						{
							if ((element as HighlightVisual).AnchorIndex.Equals(visual.AnchorIndex))
							{
								(element as HighlightVisual).Color = visual.Color;
							}
						}
					}
				}
			}
		}

	}
}
