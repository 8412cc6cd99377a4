/*
 * Shows a book as a three-page flipping reader. OpenBook loads the saved position and starts a
 * FormattingProcessor parse; when parsing completes, the control fills the visible spread forward
 * from that position, then the next spread forward and the previous spread backward. Three Grids
 * in LayoutRoot hold the Current, Next and Previous places. Each spread is two RichTextBlock
 * columns taken from two neighbouring grids, filled one formatted paragraph at a time until the
 * attached overflow reports spill. Taps queue a turn that rotates a grid's plane projection, with
 * shadow animations. When a turn's storyboard completes, the places rotate, the page now
 * off-screen is refilled from its neighbour's indices, and the first column's start is saved to
 * BookInfo.
 */
using Nornelin.Controls.PageFlipping;
using Nornelin.Settings;
using Nornelin.Utilities;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.Conversion;
using Reader.Functional.Objects;
using Reader.Functional.Processors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236

namespace Nornelin.Controls
{
    public sealed partial class ReaderControl: UserControl
    {
        #region Constructor and control setup

        /// <summary>
        /// Guards LoadedHandler, since Loaded can fire again whenever the control re-enters the
        /// visual tree. Running setup twice would subscribe the settings handlers twice.
        /// </summary>
        private bool firstLoad;

        /// <summary>
        /// Processes the book text into formatted paragraphs
        /// </summary>
        private FormattingProcessor processor;

        /// <summary>
        /// Path to the opened book
        /// </summary>
        private string filePath;

        /// <summary>
        /// Content item index where the first column of the visible spread begins. OpenBook sets it
        /// from BookInfo.CurrentPageStartsAt, SettingsSavedHandler resets it, and FillInitialData
        /// starts its first fill from it.
        /// </summary>
        private int startingIndex;

        //Animation speed in milliseconds
        private int animationSpeed;

        /// <summary>
        /// The animation speed is read only once, here; every storyboard built later uses this
        /// value, and a value of zero or less switches shadows off.
        /// </summary>
        public ReaderControl()
        {
            this.InitializeComponent();
            this.animationSpeed = ReaderSettings.GetAnimationSpeedInt();
            firstLoad = true;
            LayoutRoot.Loaded += LoadedHandler;
        }

        /// <summary>
        /// Does the one-time setup. InitializePages must have given the grids their places before
        /// FillInitialData or any GetDoublePage lookup can resolve a page.
        /// </summary>
        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            if (this.firstLoad)
            {
                this.SetupControl();
                this.InitializePages();
                this.firstLoad = false;
            }
        }
        /// <summary>
        /// Set once the processor and all six columns have taken the font size, family and line
        /// height from ContentSettings.
        /// </summary>
        bool contentInitialized = false;


        /// <summary>
        /// The ParsingCompleted handler is attached before BeginParsing so that the completion
        /// event cannot be missed. The method is async void, so callers can't await it, and a
        /// failure in the BookInfo lookup does not come back to them.
        /// </summary>
        public async void OpenBook(string filePath)
        {
            this.filePath = filePath;
            //Retrieving the BookInfo of this book
            var bookInfoDAO = new BookInfoManager();
            BookInfo info = await bookInfoDAO.Get(filePath);
            Formats format = FileUtilities.GetFormat(filePath);
            this.startingIndex = info.CurrentPageStartsAt;
            processor = new FormattingProcessor(filePath, format, this.startingIndex);
            processor.ParsingCompleted += ParsingCompletedHandler;
            processor.BeginParsing();
        }

        #endregion

        /// <summary>
        /// A spread pairs the back half of one grid (Children[1]) with the front half of the next
        /// grid (Children[0]). Current pairs Previous's back half with Current's front half; Next
        /// pairs Current's back with Next's front; Previous pairs Next's back with Previous's
        /// front. The first child of each half's inner grid is taken as the column.
        /// </summary>
        private DoublePage GetDoublePage(PageFlipping.PagePlace place)
        {
            var allpanels = AllPages;
            switch (place)
            {
                case PagePlace.Previous:
                    return new DoublePage
                    {
                        FirstBlock = (FlippingProcessor.GetPageByPlace(PagePlace.Next, allpanels).Children[1] as Grid).Children[0] as RichTextBlock,
                        SecondBlock = (FlippingProcessor.GetPageByPlace(PagePlace.Previous, allpanels).Children[0] as Grid).Children[0] as RichTextBlock
                    };
                case PagePlace.Next:
                    return new DoublePage
                    {
                        FirstBlock = (FlippingProcessor.GetPageByPlace(PagePlace.Current, allpanels).Children[1] as Grid).Children[0] as RichTextBlock,
                        SecondBlock = (FlippingProcessor.GetPageByPlace(PagePlace.Next, allpanels).Children[0] as Grid).Children[0] as RichTextBlock
                    };
                default:
                    return new DoublePage
                    {
                        FirstBlock = (FlippingProcessor.GetPageByPlace(PagePlace.Previous, allpanels).Children[1] as Grid).Children[0] as RichTextBlock,
                        SecondBlock = (FlippingProcessor.GetPageByPlace(PagePlace.Current, allpanels).Children[0] as Grid).Children[0] as RichTextBlock
                    };
            }
        }

        /// <summary>
        /// Content settings are applied before the first fill, so that the measurements made while
        /// filling use the final font and line height.
        /// </summary>
        private void ParsingCompletedHandler(object sender, EventArgs e)
        {
            this.InitializeContent();
            this.FillInitialData();
        }

        /// <summary>
        /// Fills the spreads in a fixed order: current first column, current second column, next
        /// first column, next second column, each forward from the previous column's
        /// ContentIndexProperty. After that it fills the previous spread backward from the current
        /// first column's page start. Any forward fill that places nothing ends the whole chain.
        /// </summary>
        private void FillInitialData()
        {
            var dpPrev = GetDoublePage(PagePlace.Previous);
            var dpCur = GetDoublePage(PagePlace.Current);
            var dpNext = GetDoublePage(PagePlace.Next);

            //Getting the initial PageStartIndex & ContentIndex
            int pageStartIndex = this.startingIndex;
            // Starts at 0 because the first forward fill reads only the contentIndex argument, and
            // startingIndex goes in there.
            int contentIndex = 0;

            if (!this.FillPage(dpCur.FirstBlock, dpCur.FirstBlock.OverflowContentTarget, LogicalDirection.Forward, 0, pageStartIndex)) return;

            //The new PageStartIndex is equal to the ContentIndex of the first TextBlock after
            //that block was filled with content
            contentIndex = (int)dpCur.FirstBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            pageStartIndex = (int)dpCur.FirstBlock.GetValue(FlippingProperties.ContentIndexProperty);

            //This page start index is the content index of the first block
            if (!this.FillPage(dpCur.SecondBlock, dpCur.SecondBlock.OverflowContentTarget, LogicalDirection.Forward, contentIndex, pageStartIndex)) return;

            contentIndex = (int)dpCur.SecondBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            pageStartIndex = (int)dpCur.SecondBlock.GetValue(FlippingProperties.ContentIndexProperty);
            // The next spread's first column continues from where the current second column
            // stopped, in the same way.
            if (!this.FillPage(dpNext.FirstBlock, dpNext.FirstBlock.OverflowContentTarget, LogicalDirection.Forward, contentIndex, pageStartIndex)) return;
            
            contentIndex = (int)dpNext.FirstBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            pageStartIndex = (int)dpNext.FirstBlock.GetValue(FlippingProperties.ContentIndexProperty);
            // Nothing follows this fill, so its result is not checked.
            this.FillPage(dpNext.SecondBlock, dpNext.SecondBlock.OverflowContentTarget, LogicalDirection.Forward, contentIndex, pageStartIndex);


            // The backward fill starts from the current first column's page start. If that column
            // begins at item 0, FillPageFwd stored 0 - 1 = -1, and there is no earlier content to
            // place.
            contentIndex = (int)dpCur.FirstBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            if (contentIndex < 0) return;
            // The backward fill ignores its last argument, so 0 here has no effect.
            if (!this.FillPage(dpPrev.SecondBlock, dpPrev.SecondBlock.OverflowContentTarget, LogicalDirection.Backward, contentIndex, 0)) return;

            // The previous spread's first column is filled backward to end just before the item
            // where its second column starts.
            contentIndex = (int)dpPrev.SecondBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            this.FillPage(dpPrev.FirstBlock, dpPrev.FirstBlock.OverflowContentTarget, LogicalDirection.Backward, contentIndex, 0);
        }

        /// <summary>
        /// Called after SetPlacesBk. The page that has just become Previous is refilled backward so
        /// that it ends just before the current first column's page start, second column first and
        /// then first column.
        /// </summary>
        private void UpdatePreviousPage()
        {
            var current = this.GetDoublePage(PagePlace.Current);
            var prev = GetDoublePage(PagePlace.Previous);
       
            var pageStartIndex = (int)current.FirstBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            var contentIndex = (int)current.FirstBlock.GetValue(FlippingProperties.ContentIndexProperty);

            // A false result means nothing was placed, because the book's start has been reached.
            // The first column is then left as it was.
            if (!this.FillPage(prev.SecondBlock, prev.SecondBlock.OverflowContentTarget, LogicalDirection.Backward, pageStartIndex, contentIndex)) return;

            pageStartIndex = (int)prev.SecondBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            contentIndex = (int)prev.SecondBlock.GetValue(FlippingProperties.ContentIndexProperty);

            this.FillPage(prev.FirstBlock, prev.FirstBlock.OverflowContentTarget, LogicalDirection.Backward, pageStartIndex, contentIndex);
        }

        /// <summary>
        /// Called after SetPlacesFwd. The page now at Next is refilled forward, starting from the
        /// current second column's ContentIndexProperty, which FillPageFwd reads as its content
        /// index.
        /// </summary>
        private void UpdateNextPage()
        {
            var current = this.GetDoublePage(PagePlace.Current);
            var next = GetDoublePage(PagePlace.Next);

            var pageStartIndex = (int)current.SecondBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            var contentIndex = (int)current.SecondBlock.GetValue(FlippingProperties.ContentIndexProperty);

            if (!this.FillPage(next.FirstBlock, next.FirstBlock.OverflowContentTarget, LogicalDirection.Forward, pageStartIndex, contentIndex)) return;

            pageStartIndex = (int)next.FirstBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            contentIndex = (int)next.FirstBlock.GetValue(FlippingProperties.ContentIndexProperty);

            this.FillPage(next.SecondBlock, next.SecondBlock.OverflowContentTarget, LogicalDirection.Forward, pageStartIndex, contentIndex);
        }

        #region Measurements

        public event EventHandler NeedUpdateLayout;

        /// <summary>
        /// Raised after each fill so that any subscriber can re-layout once the column contents
        /// have changed.
        /// </summary>
        private void OnNeedUpdateLayout()
        {
            if (this.NeedUpdateLayout != null)
                this.NeedUpdateLayout(this, EventArgs.Empty);
        }

        /// <summary>
        /// The area one column may fill: half of cur1's render width, minus rBlock's horizontal
        /// margins, by cur1's height minus rBlock's vertical margins. For example, a width of 1200
        /// with margins of 20 and 20 gives 1200 / 2 - 40 = 560.
        /// </summary>
        private Size MeasureSize
        {
            get
            {
                return new Size
                {
                    Width = this.cur1.RenderSize.Width / 2 - this.rBlock.Margin.Left - this.rBlock.Margin.Right,
                    Height = this.cur1.RenderSize.Height - this.rBlock.Margin.Top - this.rBlock.Margin.Bottom,
                };
            }
        }

        #endregion
        
        #region Content filling

        /// <summary>
        /// Returns false when no content item was placed. Every caller's chain stops on false.
        /// </summary>
        private bool FillPage(RichTextBlock textBlock, RichTextBlockOverflow overflow, LogicalDirection direction, int pageStartIndex, int contentIndex)
        {
            if (direction == LogicalDirection.Forward)
                return this.FillPageFwd(textBlock, overflow, pageStartIndex, contentIndex);
            else
                return this.FillPageBk(textBlock, overflow, pageStartIndex, contentIndex);
        }

        /// <summary>
        /// Adds whole paragraphs until the overflow reports spill, so the last paragraph added is
        /// the one that runs into the overflow. The overflow holds the rest, and GetNewIndexFwd
        /// then finds where to continue.
        /// </summary>
        private bool FillPageFwd(RichTextBlock textBlock, RichTextBlockOverflow overflow, int pageStartIndex, int contentIndex)
        {
            this.processor.ContentIndex = contentIndex;
            Size size = this.MeasureSize;

            // Clearing the column is what lets a refill reuse it. If stale overflow content
            // remains, UpdateLayout refreshes it before the loop checks HasOverflowContent.
            textBlock.Blocks.Clear();

            if (overflow.HasOverflowContent)
                overflow.UpdateLayout();

            var cnt = 0;
            while (!overflow.HasOverflowContent)
            {
                var formattedParagraph = this.processor.GetFormattedParagraph(LogicalDirection.Forward);
                // An empty paragraph is treated as the end of the content, so the loop stops even
                // though the column still has room.
                if (formattedParagraph.Count == 0)
                    break;
                Paragraph newParagraph = new Paragraph();
                textBlock.Blocks.Add(newParagraph);

                foreach (var element in formattedParagraph)
                {
                    var be = element.GetValue(FormattingProcessor.ContentItemProperty) as ContentItem;
                    cnt++;
                    if (ParsingUtilities.ContainsAttribute(FormattingType.Title, be.Attributes) ||
                        ParsingUtilities.ContainsAttribute(FormattingType.TitleStarts, be.Attributes))
                    {
                        // A title's first word gets an extra line break in front of it. Titles
                        // are centred.
                        if (ParsingUtilities.ContainsAttribute(FormattingType.TitleStarts, be.Attributes))
                        {
                            var breakElement = new LineBreak();
                            breakElement.SetValue(FormattingProcessor.ContentItemProperty,
                                                  new ContentItem
                                                  {
                                                      Index = be.Index,
                                                      ItemType = ContentType.LineBreak
                                                  });
                            newParagraph.Inlines.Add(breakElement);
                        }
                        newParagraph.TextAlignment = TextAlignment.Center;
                    }
                    newParagraph.Inlines.Add(element);
                    // The processor moves past each item as it is placed, so its ContentIndex ends
                    // one past the last item added.
                    this.processor.ContentIndex = be.Index + 1;
                }

                // Update the size of the RichTextBlock and overflow TextBlock.
                textBlock.Measure(size);
                // Both elements are measured after each paragraph, so that HasOverflowContent
                // reflects the new text before the loop checks it again.
                overflow.Measure(size);
            }

            // Nothing was placed, so no indices are written and the column keeps whatever values
            // it had.
            if (cnt == 0) return false;

            OnNeedUpdateLayout();
            // The first inline's index minus one; SaveCurrentIndex persists one more, the first
            // inline's index, which OpenBook later passes back in as the starting index.
            textBlock.SetValue(FlippingProperties.PageStartIndexProperty, ((textBlock.Blocks[0] as Paragraph).Inlines[0].GetValue(FormattingProcessor.ContentItemProperty) as ContentItem).Index - 1);
            //The index of the first char after the page start
            textBlock.SetValue(FlippingProperties.ContentIndexProperty, this.GetNewIndexFwd(overflow));

            return true;
        }

        /// <summary>
        /// Works in two passes. First it fills backward until the column overflows, which finds how
        /// far back one column reaches. Then it clears the column and refills it forward from that
        /// point, up to and including item pageStartIndex, so the text reads in order and ends
        /// exactly at the page start.
        /// </summary>
        private bool FillPageBk(RichTextBlock textBlock, RichTextBlockOverflow overflow, int pageStartIndex, int contentIndex)
        {
            //Setting the index of the current page start (first char)
            this.processor.PageStartIndex = pageStartIndex;
            Size size = this.MeasureSize;

            textBlock.Blocks.Clear();

            if (overflow.HasOverflowContent)
                overflow.UpdateLayout();

            var cnt = 0;

            // Stops at spill, or once the processor's PageStartIndex drops below 0, meaning item 0
            // has been placed.
            while (!overflow.HasOverflowContent && this.processor.PageStartIndex > -1)
            {
                var formattedParagraph = this.processor.GetFormattedParagraph(LogicalDirection.Backward);
                Paragraph newParagraph = new Paragraph();
                textBlock.Blocks.Add(newParagraph);

                // Inlines and paragraphs are added in reverse reading order. This first pass only
                // measures how much content fits, since the column is cleared before the second
                // pass.
                for (var i = formattedParagraph.Count - 1; i > -1; i--)
                {
                    var be = formattedParagraph[i].GetValue(FormattingProcessor.ContentItemProperty) as ContentItem;
                    // The paragraph's first item is handled last, so the processor then points
                    // just before it. For a paragraph with items 10 to 14, PageStartIndex becomes
                    // 9.
                    if (i == 0)
                        this.processor.PageStartIndex = be.Index - 1;
                    cnt++;
                    if (ParsingUtilities.ContainsAttribute(FormattingType.Title, be.Attributes) ||
                        ParsingUtilities.ContainsAttribute(FormattingType.TitleStarts, be.Attributes))
                    {
                        if (ParsingUtilities.ContainsAttribute(FormattingType.TitleStarts, be.Attributes))
                        {
                            var breakElement = new LineBreak();
                            breakElement.SetValue(FormattingProcessor.ContentItemProperty,
                                                  new ContentItem
                                                      {
                                                          Index = be.Index,
                                                          ItemType = ContentType.LineBreak
                                                      });
                            newParagraph.Inlines.Add(breakElement);
                        }
                        newParagraph.TextAlignment = TextAlignment.Center;
                    }

                    newParagraph.Inlines.Add(formattedParagraph[i]);
                }

                // Update the size of the RichTextBlock and overflow TextBlock.
                textBlock.Measure(size);
                overflow.Measure(size);
            }

            // The next forward fill continues after the page start. Ending at item 99 gives a
            // content index of 100, and this is set even when nothing is placed.
            textBlock.SetValue(FlippingProperties.ContentIndexProperty, pageStartIndex + 1);

            if (cnt == 0)
            {
                // Setting -1 marks the column as having no content before it, which MoveBack and
                // FillInitialData both check.
                textBlock.SetValue(FlippingProperties.PageStartIndexProperty, -1);
                return false;
            }

            OnNeedUpdateLayout();


            // Continuing the example: if the overflow point works out to 61, the page-start value
            // becomes 59 and the refill begins at item 60.
            contentIndex = this.GetNewIndexFwd(overflow);
            textBlock.SetValue(FlippingProperties.PageStartIndexProperty, contentIndex - 2);

            int start = contentIndex - 1;
            textBlock.Blocks.Clear();

            // The forward refill starts at the first item that fit in the backward pass.
            this.processor.ContentIndex = start;

            //Fill in the block with all content, the new block HAS to hold all the content to end on the page start index
            while (start <= pageStartIndex)
            {
                var formattedParagraph = this.processor.GetFormattedParagraph(LogicalDirection.Forward);
                Paragraph newParagraph = new Paragraph();
                textBlock.Blocks.Add(newParagraph);

                foreach (var element in formattedParagraph)
                {
                    start = (element.GetValue(FormattingProcessor.ContentItemProperty) as ContentItem).Index;
                    processor.ContentIndex = start + 1;
                    if (start > pageStartIndex)
                        break;
                    newParagraph.Inlines.Add(element);
                }
            }

            OnNeedUpdateLayout();
            return true;
        }

        private int GetNewContentIndexBk(RichTextBlock rtb)
        {
            for (var i = rtb.Blocks.Count - 1; i > -1; i--)
                for (var j = (rtb.Blocks[i] as Paragraph).Inlines.Count - 1; j > -1; j--)
                {
                    //Return the contentIndex of the element which was removed to make the content fit the page
                    return ((rtb.Blocks[i] as Paragraph).Inlines[j].GetValue(FormattingProcessor.ContentItemProperty) as ContentItem).Index;
                }
            return -1;
        }

        private int GetNewIndexBk(RichTextBlockOverflow overflow)
        {
            Size size = this.MeasureSize;
            RichTextBlock textBlock = overflow.ContentSource;
            bool entryRemoved = false;

            textBlock.Measure(size);
            overflow.Measure(size);

            while (overflow.HasOverflowContent)
            {
                foreach (Paragraph paragraph in textBlock.Blocks)
                {
                    for (var j = 0; j < paragraph.Inlines.Count; j++)
                    {
                        paragraph.Inlines.RemoveAt(j);
                        // Update the size of the RichTextBlock and overflow TextBlock.
                        textBlock.Measure(size);
                        overflow.Measure(size);
                        if (!overflow.HasOverflowContent)
                        {
                            entryRemoved = true;
                            break;
                        }
                    }
                    if (entryRemoved)
                        break;
                }
            }

            OnNeedUpdateLayout();


            foreach (Paragraph paragraph in textBlock.Blocks)
                foreach (Inline inline in paragraph.Inlines)
                    return (inline.GetValue(FormattingProcessor.ContentItemProperty) as ContentItem).Index;

            return -1;
        }

        /// <summary>
        /// Finds the item after the last placed item. It takes the offset of the block's
        /// ContentEnd, finds the paragraph whose range covers that offset, and returns the index of
        /// the first inline covering it, plus one. If no inline covers it but the paragraph's last
        /// inline ends before it, that inline's index plus one is used. With no match in any
        /// paragraph, the processor's current ContentIndex is returned.
        /// </summary>
        private int GetNewIndexFwd(RichTextBlockOverflow overflow)
        {
            RichTextBlock textBlock = overflow.ContentSource;

            int start = textBlock.ContentEnd.Offset;

            foreach (Paragraph paragraph in textBlock.Blocks)
            {
                if (paragraph.ElementStart.Offset <= start && paragraph.ElementEnd.Offset >= start)
                {
                    // An inline matches if its content range holds the offset, or if its element
                    // range starts at or before the offset and does not end before it.
                    IEnumerable<Inline> inlines = paragraph.Inlines.Where(inline => (inline.ContentStart.Offset <= start && inline.ContentEnd.Offset >= start)
                        || (inline.ElementStart.Offset <= start && !(inline.ElementEnd.Offset < start)));

                    if (inlines.Count() > 0)
                        return (inlines.First().GetValue(FormattingProcessor.ContentItemProperty) as ContentItem).Index + 1;
                    else if (paragraph.Inlines.Count > 0 && paragraph.Inlines.Last().ContentEnd.Offset < start)
                        return (paragraph.Inlines.Last().GetValue(FormattingProcessor.ContentItemProperty) as ContentItem).Index + 1;
                }
            }
            return this.processor.ContentIndex;
        }

        #endregion

        /// <summary>
        /// The XAML child order decides the starting places: child 0 begins as Current, child 1 as
        /// Next and child 2 as Previous. After that the places rotate and the child order stays
        /// fixed.
        /// </summary>
        private void InitializePages()
        {
            FlippingProcessor.SetPagePlace(LayoutRoot.Children[0] as Grid, PagePlace.Current);
            FlippingProcessor.SetPagePlace(LayoutRoot.Children[1] as Grid, PagePlace.Next);
            FlippingProcessor.SetPagePlace(LayoutRoot.Children[2] as Grid, PagePlace.Previous);
        }

        /// <summary>
        /// The style is looked up in the control's own resources under the key rtBoxOverflow. The
        /// as cast yields null if that entry is not a Style.
        /// </summary>
        private void SetOverflowStyle(RichTextBlockOverflow flow)
        {
            this.SetElementStyle(flow, "rtBoxOverflow");
        }

        private void SetElementStyle(FrameworkElement element, string styleKey)
        {
            element.Style = this.Resources[styleKey] as Style;
        }
      
        /// <summary>
        /// A tap right of the control's middle turns forward, and any other tap turns back. For
        /// example, with a width of 1000, a tap at x = 600 is past 500, so it goes forward.
        /// </summary>
        private void TappedHandler(object sender, TappedRoutedEventArgs e)
        {
            if (e.GetPosition(this).X > this.ActualWidth / 2)
                this.MoveNext();
            else
                this.MoveBack();
        }

        #region Straigh navigation methods

        /// <summary>
        /// A turn is queued only while the current second column ends before the last content item.
        /// With 500 items, a content index of 498 still turns, and 499 does not.
        /// </summary>
        private void MoveNext()
        {
            var i = (int)GetDoublePage(PagePlace.Current).SecondBlock.GetValue(FlippingProperties.ContentIndexProperty);
            if (i < processor.ContentItems.Count - 1)
            {

                QueueDispatcher.Current.AddToPageTurningQueue(() => TurnPageForward(FlippingProcessor.GetPageByPlace(PagePlace.Current, this.AllPages)));
            }
        }

        /// <summary>
        /// A previous page exists only while the current first column's page-start value is above
        /// 0. Both -1 and 0 block the turn.
        /// </summary>
        private void MoveBack()
        {
            var i = (int)GetDoublePage(PagePlace.Current).FirstBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            if (i > 0)
            {
                QueueDispatcher.Current.AddToPageTurningQueue(() => TurnPageBack(FlippingProcessor.GetPageByPlace(PagePlace.Previous, this.AllPages)));
            }
        }

        /// <summary>
        /// Awaited by both turn-completed handlers after the places have rotated, so the value
        /// saved comes from the new current spread. The BookInfo record is read fresh, then updated
        /// with the position and the time it was opened.
        /// </summary>
        private async Task SaveCurrentIndex()
        {
            //Getting the index of the first character on the screen, that way we know where to start the content
            DoublePage left = this.GetDoublePage(PagePlace.Current);
            // The first item of the first column on screen, one past its page start, is the value
            // OpenBook reads back as CurrentPageStartsAt.
            int index = (int)left.FirstBlock.GetValue(FlippingProperties.PageStartIndexProperty);
            var manager = new BookInfoManager();
            var bookInfo = await manager.Get(this.filePath);
            bookInfo.CurrentPageStartsAt = index + 1;
            bookInfo.LastOpened = DateTime.Now;
            await manager.Update(bookInfo);
        }

        #endregion

        #region Page Transition Methods

        /// <summary>
        /// Waits half the flip time before swapping the two halves of the turning page. The
        /// rotation to 180 has no easing, so at that moment the page has come about halfway from
        /// its starting angle, which is edge-on if it started at 0. Until the storyboard completes,
        /// the place Current still names the turning grid. The back half, Children[1], is raised
        /// above the front half.
        /// </summary>
        private async void SwitchZIndexesFwd()
        {
            await Task.Delay(this.animationSpeed / 2);

            var panell = (Panel)FlippingProcessor.GetPageByPlace(PagePlace.Current, this.AllPages);

            //Setting of the new ZIndexes
            Canvas.SetZIndex(panell.Children[0], 0);
            Canvas.SetZIndex(panell.Children[1], 1);
        }

        /// <summary>
        /// Sets up z-order before a backward turn. The Next grid is set to RotationY 180 because
        /// SetPlacesBk turns it into Previous, and Previous pages rest at 180. The Previous grid is
        /// raised above Current, and within each grid the halves are ordered so that the turning
        /// page's front half lies on top.
        /// </summary>
        private async void SwitchZIndexesBk()
        {
            //Setting the zindex so the flipping works smoothly and correctly
            Grid panel3 = FlippingProcessor.GetPageByPlace(PagePlace.Next, this.AllPages);
            ((PlaneProjection)panel3.Projection).RotationY = 180;

            Canvas.SetZIndex(panel3, 0);
            Canvas.SetZIndex(panel3, 0);
            Canvas.SetZIndex(panel3.Children[0], 1);
            Canvas.SetZIndex(panel3.Children[1], 1);


            var panell = FlippingProcessor.GetPageByPlace(PagePlace.Current, this.AllPages);

            Canvas.SetZIndex(panell, 0);
            Canvas.SetZIndex(panell.Children[0], 1);
            Canvas.SetZIndex(panell.Children[1], 0);

            var panel2 = FlippingProcessor.GetPageByPlace(PagePlace.Previous, this.AllPages);

            Canvas.SetZIndex(panel2, 1);
            Canvas.SetZIndex(panel2.Children[0], 1);
            Canvas.SetZIndex(panel2.Children[1], 0);
        }


        /// <summary>
        /// The page rotation always runs, even with animation off, because its Completed handler
        /// rotates the places, refills, saves and calls CompletePageTurningExecution. With a speed
        /// of zero or less, its keyframe is at time 0, so it completes at once. The shadow
        /// storyboards run only when animation is on.
        /// </summary>
        private void TurnPageForward(Grid page)
        {
            //When there are static blocks don't forget
            this.RestoreStaticBlock();

            //Shadow animations
            Storyboard frontShadowStory = this.Story;
            // Each read of Story returns a new Storyboard, so the two shadow stories and the page
            // story are separate objects, and handlers do not build up across turns.
            Storyboard backShadowStory = this.Story;

            //Get animation of next, make it visible (normally it's hidden) and attach event handlers
            Grid nextPage = FlippingProcessor.GetPageByPlace(PagePlace.Next, this.AllPages);
            Border backShadow = this.GetRightPageBackShadow(nextPage);
            if (!this.IsAnimationOff)
                backShadow.Visibility = Visibility.Visible;

            DoubleAnimationUsingKeyFrames backShadowAnimation = this.GetBackShadowAnimationFwd(backShadow);
            backShadowAnimation.Completed += ShadowAnimation2FwdCompletedHandler;
            backShadowAnimation.SetValue(FlippingProperties.AnimatedObject, backShadow);
            backShadowStory.Children.Add(backShadowAnimation);

            //Get animation of current, attach events, create animation
            Storyboard storyFront = Story;

            DoubleAnimationUsingKeyFrames animation = GetAnimationFwd(page);
            //Keeping shadow fixed during animation
            Border frontShadow = GetRightPageFrontShadow(page);

            DoubleAnimationUsingKeyFrames frontShadowAnimation = GetFrontShadowAnimationFwd(frontShadow);
            frontShadowAnimation.SetValue(FlippingProperties.AnimatedObject, frontShadow);
            frontShadowAnimation.Completed += this.ShadowAnimationFwdCompletedHandler;

            storyFront.Completed += TurnPageFwdStoryCompletedHandler;

            //Organize z indexes so that animation works correctly
            storyFront.Children.Add(animation);
            frontShadowStory.Children.Add(frontShadowAnimation);
            SwitchZIndexesFwd();

            if (!this.IsAnimationOff)
            {
                backShadowStory.Begin();
                frontShadowStory.Begin();
            }
            storyFront.Begin();
        }

        /// <summary>
        /// Moves the back shadow to X = 60 and collapses it once its slide ends, so that the next
        /// forward turn starts from the same position. RenderTransform must be a
        /// TranslateTransform.
        /// </summary>
        private void ShadowAnimation2FwdCompletedHandler(object sender, object e)
        {
            Border shadow = (sender as Timeline).GetValue(FlippingProperties.AnimatedObject) as Border;
            (shadow.RenderTransform as TranslateTransform).X = 60;
            shadow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The AnimatedObject value stored on the timeline tells this shared handler which border
        /// finished.
        /// </summary>
        private void ShadowAnimationFwdCompletedHandler(object sender, object e)
        {
            ((sender as Timeline).GetValue(FlippingProperties.AnimatedObject) as Border).Opacity = 0;
        }

        /// <summary>
        /// Shadow positions inside a page half: the front shadow is child 2 of the front half,
        /// Children[0], and the back shadow is child 3 of the same half.
        /// </summary>
        private Border GetRightPageFrontShadow(Grid currentPage)
        {
            return ((currentPage.Children[0] as Grid).Children[2] as Border);
        }

        /// <summary>
        /// The left-hand front shadow is child 2 of the back half, Children[1].
        /// </summary>
        private Border GetLeftPageFrontShadow(Grid previousPage)
        {
            return ((previousPage.Children[1] as Grid).Children[2] as Border);
        }

        private Border GetRightPageBackShadow(Grid nextPage)
        {
            return ((nextPage.Children[0] as Grid).Children[3] as Border);
        }

        /// <summary>
        /// A speed of zero or less counts as no animation. The shadows stay hidden, and every
        /// keyframe time is at or below 0.
        /// </summary>
        private bool IsAnimationOff
        {
            get
            {
                return this.animationSpeed <= 0;
            }
        }

        /// <summary>
        /// Puts the column that SetPlacesFwd lifted into LayoutRoot back at index 0 of its grid in
        /// place of the placeholder, before either turn.
        /// </summary>
        private void RestoreStaticBlock()
        {
            // While a column is lifted out, its grid holds the replacement at index 0. This swaps
            // them back and drops the translation.
            if (StaticBlock != null)
            {
                StaticBlock.RenderTransform = null;
                LayoutRoot.Children.Remove(StaticBlock);
                (StaticParent as Grid).Children.Remove(ReplacementBlock);
                (StaticParent as Grid).Children.Insert(0, StaticBlock);
                StaticBlock = null;
            }
        }

        /// <summary>
        /// Turns the Previous grid back to RotationY 0. The back-shadow storyboard is set up but
        /// not started here, and only the front shadow runs when animation is on.
        /// </summary>
        private async void TurnPageBack(Grid page)
        {
            this.RestoreStaticBlock();

            Border frontShadow = this.GetLeftPageFrontShadow(page);
            // The forward front-shadow animation is reused for the left page's shadow, with a
            // different Completed handler.
            DoubleAnimationUsingKeyFrames frontShadowAnimation = this.GetFrontShadowAnimationFwd(frontShadow);
            frontShadowAnimation.SetValue(FlippingProperties.AnimatedObject, frontShadow);
            frontShadowAnimation.Completed += this.frontShadowAnimation_Completed;

            Storyboard frontShadowStory = this.Story;
            frontShadowStory.Children.Add(frontShadowAnimation);

            //Back shadow animation
            Storyboard backShadowStory = this.Story;

            //Get the back shadow of the current page and attach event handlers
            Grid nextPage = FlippingProcessor.GetPageByPlace(PagePlace.Current, this.AllPages);
            Border backShadow = this.GetRightPageBackShadow(nextPage);
            DoubleAnimationUsingKeyFrames backShadowAnimation = this.GetBackShadowAnimationBack(backShadow);
            backShadowAnimation.Completed += this.backShadowAnimationBkCompletedHandler;
            backShadowAnimation.SetValue(FlippingProperties.AnimatedObject, backShadow);
            backShadowStory.Children.Add(backShadowAnimation);

            //Get animation of current, attach events, create animation
            Storyboard storyCurrent = Story;

            DoubleAnimationUsingKeyFrames animation = GetAnimationBk(page);

            storyCurrent.Completed += this.TurnPageBkStoryCompletedHandler;

            //Organize z indexes so that animation works correctly
            storyCurrent.Children.Add(animation);
            this.SwitchZIndexesBk();

            if (!this.IsAnimationOff)
            {
                frontShadowStory.Begin();
            }
            storyCurrent.Begin();
        }

        private void backShadowAnimationBkCompletedHandler(object sender, object e)
        {
            ((sender as Timeline).GetValue(FlippingProperties.AnimatedObject) as Border).Visibility = Visibility.Collapsed;
        }

        private void frontShadowAnimation_Completed(object sender, object e)
        {
            ((sender as Timeline).GetValue(FlippingProperties.AnimatedObject) as Border).Opacity = 0;
        }

        /// <summary>
        /// Order matters. The places must rotate before UpdatePreviousPage, so that Previous names
        /// the grid now off-screen, and the save comes after the refill.
        /// CompletePageTurningExecution is called last.
        /// </summary>
        private async void TurnPageBkStoryCompletedHandler(object sender, object e)
        {
            this.SetPlacesBk();
            this.UpdatePreviousPage();
            await this.SaveCurrentIndex();
            QueueDispatcher.Current.CompletePageTurningExecution();
        }

        /// <summary>
        /// This runs the same sequence for a forward turn: rotate the places, refill the new Next
        /// page, save, and then tell the queue the turn is done.
        /// </summary>
        private async void TurnPageFwdStoryCompletedHandler(object sender, object e)
        {
            this.SetPlacesFwd();
            this.UpdateNextPage();
            await this.SaveCurrentIndex();
            QueueDispatcher.Current.CompletePageTurningExecution();
        }

        /// <summary>
        /// Only the first three LayoutRoot children are pages. A lifted StaticBlock is appended
        /// after them, so it is never picked up as a page.
        /// </summary>
        private Grid[] AllPages
        {
            get
            {
                return new[]
                {
                    this.LayoutRoot.Children[0] as Grid, this.LayoutRoot.Children[1] as Grid,
                    this.LayoutRoot.Children[2] as Grid
                };
            }
        }

        /// <summary>
        /// The first column of the current spread, moved out of its grid into LayoutRoot at the end
        /// of a forward turn. It is non-null until RestoreStaticBlock puts it back.
        /// </summary>
        private RichTextBlock StaticBlock { get; set; }

        /// <summary>
        /// The placeholder block left in the lifted column's slot.
        /// </summary>
        private RichTextBlock ReplacementBlock { get; set; }

        /// <summary>
        /// The inner grid the lifted column came from, and where RestoreStaticBlock puts it back.
        /// </summary>
        private FrameworkElement StaticParent { get; set; }

        /// <summary>
        /// Rotates the places forward: Current becomes Previous, Next becomes Current, and Previous
        /// becomes Next. The new current first column is then moved into LayoutRoot with its size
        /// fixed at its current actual size, and a new RichTextBlock takes its slot.
        /// </summary>
        private void SetPlacesFwd()
        {
            var allpanels = AllPages;
            Grid InCurr = FlippingProcessor.GetPageByPlace(PagePlace.Current, allpanels);
            Grid NextPage = FlippingProcessor.GetPageByPlace(PagePlace.Next, allpanels);
            Grid InPrev = FlippingProcessor.GetPageByPlace(PagePlace.Previous, allpanels);

            FlippingProcessor.SetPagePlace(InCurr, PagePlace.Previous);
            FlippingProcessor.SetPagePlace(NextPage, PagePlace.Current);
            FlippingProcessor.SetPagePlace(InPrev, PagePlace.Next);

            DoublePage old = GetDoublePage(PagePlace.Current);

            StaticBlock = old.FirstBlock;
            StaticBlock.Width = StaticBlock.ActualWidth;
            StaticBlock.Height = StaticBlock.ActualHeight;

            StaticParent = (old.FirstBlock.Parent as FrameworkElement);
            ReplacementBlock = new RichTextBlock();
            var replacementOverflow = new RichTextBlockOverflow();
            this.SetOverflowStyle(replacementOverflow);
            ReplacementBlock.OverflowContentTarget = replacementOverflow;

            // GetDoublePage found this block at Children[0], so the index here is 0, and later
            // lookups through Children[0] find the replacement.
            int staticBlockIndex = ((StaticParent as Grid).Children).IndexOf(StaticBlock);

            (StaticParent as Grid).Children.Remove(StaticBlock);

            StaticBlock.RenderTransform = new TranslateTransform
            {
                X = -2,
                Y = -2
            };

            LayoutRoot.Children.Add(StaticBlock);
            (StaticParent as Grid).Children.Insert(staticBlockIndex, ReplacementBlock);

            // The replacement carries the lifted column's indices. MoveBack, SaveCurrentIndex,
            // UpdatePreviousPage and SettingsSavedHandler read the current first column through
            // GetDoublePage, so they read these values.
            ReplacementBlock.SetValue(FlippingProperties.PageStartIndexProperty, StaticBlock.GetValue(FlippingProperties.PageStartIndexProperty));
            ReplacementBlock.SetValue(FlippingProperties.ContentIndexProperty, StaticBlock.GetValue(FlippingProperties.ContentIndexProperty));
        }

        /// <summary>
        /// Rotates the places backward: Current becomes Next, Next becomes Previous, and Previous
        /// becomes Current. It is the reverse of SetPlacesFwd, with no column lifted out.
        /// </summary>
        private void SetPlacesBk()
        {
            var allpanels = AllPages;
            Grid InCurr = FlippingProcessor.GetPageByPlace(PagePlace.Current, allpanels);
            Grid NextPage = FlippingProcessor.GetPageByPlace(PagePlace.Next, allpanels);
            Grid InPrev = FlippingProcessor.GetPageByPlace(PagePlace.Previous, allpanels);

            FlippingProcessor.SetPagePlace(InCurr, PagePlace.Next);
            FlippingProcessor.SetPagePlace(NextPage, PagePlace.Previous);
            FlippingProcessor.SetPagePlace(InPrev, PagePlace.Current);
        }

        /// <summary>
        /// Returns a new Storyboard on every read. Callers that need the same storyboard must keep
        /// the reference.
        /// </summary>
        private Storyboard Story
        {
            get
            {
                return new Storyboard();
            }
        }

        /// <summary>
        /// Turns the page by animating its PlaneProjection RotationY to 180 over the full animation
        /// speed. No From value is set, so the rotation starts from the current angle, and the
        /// page's Projection must be a PlaneProjection.
        /// </summary>
        private DoubleAnimationUsingKeyFrames GetAnimationFwd(Grid panelToAnimate)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(0),
                KeyFrames =
                {
                    new EasingDoubleKeyFrame
                    {
                        Value = 180,
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(this.animationSpeed))
                    }
                }
            };
            Storyboard.SetTarget(animation, panelToAnimate);
            Storyboard.SetTargetProperty(animation, "(FrameworkElement.Projection).(PlaneProjection.RotationY)");
            return animation;
        }

        #region BkAnimations

        /// <summary>
        /// Fades the front shadow's Opacity toward 100 over a third of the turn, with a cubic
        /// ease-in.
        /// </summary>
        private DoubleAnimationUsingKeyFrames GetFrontShadowAnimationFwd(Border shadowToAnimate)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(0),
                KeyFrames =
                {
                    new EasingDoubleKeyFrame
                    {
                        Value = 100,
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(this.animationSpeed / 3)),
                        EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
                    }
                }
            };
            Storyboard.SetTarget(animation, shadowToAnimate);
            Storyboard.SetTargetProperty(animation, "FrameworkElement.Opacity");
            return animation;
        }

        /// <summary>
        /// Slides the back shadow to X = -480. It starts after a quarter of the turn and reaches
        /// the keyframe a third of the speed after that. For a speed of 600, it runs from 150 ms to
        /// 350 ms.
        /// </summary>
        private DoubleAnimationUsingKeyFrames GetBackShadowAnimationFwd(Border shadowToAnimate)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(this.animationSpeed / 4),
                KeyFrames =
                {
                    new EasingDoubleKeyFrame
                    {
                        Value = -480,
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(this.animationSpeed / 3))
                    }
                }
            };
            Storyboard.SetTarget(animation, shadowToAnimate);
            Storyboard.SetTargetProperty(animation, "(FrameworkElement.RenderTransform).(TranslateTransform.X)");
            return animation;
        }

        /// <summary>
        /// Slides the back shadow to X = 120 over half the turn.
        /// </summary>
        private DoubleAnimationUsingKeyFrames GetBackShadowAnimationBack(Border shadowToAnimate)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(0),
                KeyFrames =
                {
                    new EasingDoubleKeyFrame
                    {
                        Value = 120,
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(this.animationSpeed / 2))
                    }
                }
            };
            Storyboard.SetTarget(animation, shadowToAnimate);
            Storyboard.SetTargetProperty(animation, "(FrameworkElement.RenderTransform).(TranslateTransform.X)");
            return animation;
        }

        #endregion

        /// <summary>
        /// Turns the page back to RotationY 0 over the full animation speed.
        /// </summary>
        private DoubleAnimationUsingKeyFrames GetAnimationBk(Grid panelToAnimate)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(0),
                KeyFrames =
                {
                    new EasingDoubleKeyFrame
                    {
                        Value = 0,
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(this.animationSpeed))
                    }
                }
            };
            Storyboard.SetTarget(animation, panelToAnimate);
            Storyboard.SetTargetProperty(animation, "(FrameworkElement.Projection).(PlaneProjection.RotationY)");
            return animation;
        }
        #endregion

        #region Settings

        /// <summary>
        /// The settings events are subscribed once, from the first Loaded. Font size, family and
        /// line height apply at once, and a settings save re-runs the whole layout.
        /// </summary>
        public void SetupControl()
        {
            ContentSettings.Instance.FontSizeChanged += this.SettingsFontSizeChanged;
            ContentSettings.Instance.FontFamilyChanged += this.SettingsFontFamilyChanged;
            ContentSettings.Instance.FontLineHeightChanged += this.FontLineHeightChangedHandler;
            ContentSettings.Instance.SettingsSaved += this.SettingsSavedHandler;
        }

        private void FontLineHeightChangedHandler(object sender, EventArgs e)
        {
            this.ChangeLineHeight(ContentSettings.Instance.FontLineHeight);
        }

        private void SettingsSavedHandler(object sender, EventArgs e)
        {
            // Refilling starts one past the current first column's page-start value, which is that
            // column's first item. A value of 39 gives startingIndex 40.
            this.startingIndex = (int)this.GetDoublePage(PagePlace.Current).FirstBlock.GetValue(FlippingProperties.PageStartIndexProperty) + 1;
            this.FillInitialData();
        }

        private void SettingsFontFamilyChanged(object sender, EventArgs e)
        {
            this.ChangeFontFamily(ContentSettings.Instance.FontFamily);
        }

        private void SettingsFontSizeChanged(object sender, EventArgs e)
        {
            this.ChangeFontSize(ContentSettings.Instance.FontSize);
        }

        /// <summary>
        /// The processor gets the same value for body and title size, so titles are formatted at
        /// the body size from then on.
        /// </summary>
        private void ChangeFontSize(double fontSize)
        {
            this.processor.FontSize = fontSize;
            this.processor.FontTitleSize = fontSize;
            foreach (var textBlock in this.GetAllTextBlocks())
                textBlock.FontSize = fontSize;
        }

        private void ChangeLineHeight(double lineHeight)
        {
            foreach (var textBlock in this.GetAllTextBlocks())
                textBlock.LineHeight = lineHeight;
        }

        private void ChangeFontFamily(FontFamily fontFamily)
        {
            this.processor.Font = fontFamily;
            foreach (var textBlock in this.GetAllTextBlocks())
                textBlock.FontFamily = fontFamily;
        }

        /// <summary>
        /// Always returns six columns: the first and second column of the Previous, Current and
        /// Next spreads, in that order.
        /// </summary>
        private RichTextBlock[] GetAllTextBlocks()
        {
            List<RichTextBlock> list = new List<RichTextBlock>();
            DoublePage[] dPages = 
            { 
                this.GetDoublePage(PagePlace.Previous), 
                this.GetDoublePage(PagePlace.Current), 
                GetDoublePage(PagePlace.Next)
            };
            foreach (var dp in dPages)
            {
                list.Add(dp.FirstBlock);
                list.Add(dp.SecondBlock);
            }
            return list.ToArray();
        }

        public bool ContentInitialized
        {
            get { return this.contentInitialized; }
        }

        /// <summary>
        /// Runs only once per control. Later changes come through the settings event handlers.
        /// </summary>
        private void InitializeContent()
        {
            if (this.contentInitialized)
                return;
            this.ChangeFontSize(ContentSettings.Instance.FontSize);
            this.ChangeFontFamily(ContentSettings.Instance.FontFamily);
            this.ChangeLineHeight(ContentSettings.Instance.FontLineHeight);
            this.contentInitialized = true;
        }

        #endregion


        /// <summary>
        /// The two columns of one spread, as GetDoublePage resolves them across two neighbouring
        /// grids.
        /// </summary>
        private class DoublePage
        {
            public RichTextBlock FirstBlock { get; set; }
            public RichTextBlock SecondBlock { get; set; }
        }

    }
}
