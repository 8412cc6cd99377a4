/*
 * Handles text selection in the reader control: it maps the selected lines to the text blocks they
 * touch, rebuilds the selected text from them, and drives the selection menu. The share, copy,
 * search, define, tweet and highlight handlers each hide the menu, read the text into the shared
 * selection field and finish with DisableSelection, which clears the selected lines and hides the
 * handles. A tap on the main grid first dismisses a selection or consumes a one-shot highlight or
 * footnote flag, and only then turns the page by tap region, within the book start and end checks.
 * While a flyout or definition popup is open, keyboard-triggered search is switched off; it comes
 * back when that flyout or popup closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Search;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;
using Callisto.Controls;
using Nornelin.Controls.Popups;
using Nornelin.Localization;
using Nornelin.Highlights;
using Client.ELNONIX.Objects;
using Nornelin.Controls.TextSelection;
using Reader.Functional.Processors;
using Nornelin.Controls.PageFlipping;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Storage;
using Nornelin.Settings;
using System.Net;
using System.Net.Http;

namespace Nornelin.Controls.Curl
{
    public sealed partial class ReaderComponent : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Walks the line's children from last to first and returns the last one whose bounds meet
        /// the selected area. Child bounds are measured in the line parent's space, and
        /// selectedArea is moved from this control's space into that same space. A hit is then
        /// mapped back into this control's space. If no child meets the area, selectedArea comes
        /// back unchanged.
        /// </summary>
        private Rect GetLastSelectedWordInLineRect(Grid line, Rect selectedArea)
        {
            for (var i = line.Children.Count - 1; i > -1; i--)
            {
                var que = line.Children[i] as FrameworkElement;
                var rect = que.TransformToVisual(line.Parent as UIElement).TransformBounds(new Rect(0, 0, que.ActualWidth, que.ActualHeight));
                if (Intersects((TransformToVisual(line.Parent as UIElement).TransformBounds(selectedArea)), rect))
                {
                    return (line.Parent as UIElement).TransformToVisual(this).TransformBounds(rect); 
                }
            }
            return selectedArea;
        }

        /// <summary>
        /// Forward counterpart of the method above, but everything stays in mainGrid space. Child
        /// bounds are taken relative to mainGrid and compared with selectedArea as given, so the
        /// caller must pass the area in mainGrid coordinates. The first hit is returned as it is.
        /// </summary>
        private Rect GetFirstSelectedWordInLineRect(Grid line, Rect selectedArea)
        {
            for (var i = 0; i < line.Children.Count; i++)
            {
                var que = line.Children[i] as FrameworkElement;
                var rect = que.TransformToVisual(this.mainGrid).TransformBounds(new Rect(0, 0, que.ActualWidth, que.ActualHeight));
                if (Intersects(selectedArea, rect)) 
                { return rect; }
            }
            return selectedArea;
        }

        /// <summary>
        /// Rect is a value type, so Intersect only shrinks the local copy and the caller's
        /// rectangles stay untouched. A non-empty result means the two overlap.
        /// </summary>
        private bool Intersects(Rect rect1, Rect rect2)
        {
            rect1.Intersect(rect2);
            return (!rect1.IsEmpty);
        }

        /// <summary>
        /// Any tap on the selection shows the menu. The dispatcher is created and wired on first
        /// use.
        /// </summary>
        private void SelectionTappedHandler(object sender, TappedRoutedEventArgs e)
        {
            GetSelectionMenuDispatcher().ShowMenu();
        }

        /// <summary>
        /// Rebuilds the selected text from the blocks returned by GetSelectedBlocks, in visual
        /// order. It also records highlightStartsAt, the content index of the first block, for the
        /// highlight flyout. GetSelectedBlocks must run first, because it refills
        /// paragrapsInSelection, which decides each block's separator. With no selected lines, the
        /// text is empty.
        /// </summary>
        SelectionObject GetSelection()
        {
            var selectionObj = new SelectionObject();
            var stringbuilder = new StringBuilder();
            var paragraphConstant = 0;
            var len = 0;

            var selectedBlocks = GetSelectedBlocks();
            selectionObj.SelectedItems.AddRange(selectedBlocks);

            foreach (var bsd in selectedBlocks)
            {
                var suff = " ";
                // The separator is a line break when the running block counter is one of the
                // indexes recorded in paragrapsInSelection, and a space otherwise.
                if (paragrapsInSelection.Contains(paragraphConstant))
                {
                    suff = "\r\n";
                }
                var ci = (bsd.GetValue(FormattingProcessor.ContentItemProperty) as ContentItem);
                if (paragraphConstant == 0)
                {
                    highlightStartsAt = ci.Index;
                }
                var tt = bsd.Text;
                // A block flagged as a hyphenation part takes the full word from its content item
                // instead of its fragment. It also removes whatever the previous block appended,
                // which starts at len. Example: if len is 10 and "exam " brought the builder to
                // 15, then 5 characters are removed before the whole word and its separator are
                // appended.
                if (ci.IsHyphenationPart)
                {
                    tt = FProcessor.ContentItems[ci.Index].GetContent<string>();
                    var partialLen = (stringbuilder.Length - len);
                    stringbuilder.Remove(len, partialLen);
                }
                len = stringbuilder.Length;
                stringbuilder.Append(tt + suff);
                paragraphConstant++;
            }
            selectionObj.Text = stringbuilder.ToString();
            return selectionObj;
        }

        private string GetSelectedText()
        {
            return GetSelection().Text;

        }


        /// <summary>
        /// Returns the TextBlocks in every selected line whose bounds, measured against
        /// PositionReference, meet that line's SelectedArea. Non-TextBlock children are skipped but
        /// still counted. The counter i indexes the line, j the child within the line, and k the
        /// child across all lines.
        /// </summary>
        private List<TextBlock> GetSelectedBlocks()
        {
            paragrapsInSelection.Clear();  
            var blocks = new List<TextBlock>();
            var i = 0;
            var k = 0;

            foreach (var line in selectedLines)
            {
                var j = 0;

                foreach (FrameworkElement que in line.Line.Children)
                {
                    if (que is TextBlock)
                    {
                        var rect = (que as FrameworkElement).TransformToVisual(PositionReference).
                            TransformBounds(new Rect(0, 0, que.ActualWidth, que.ActualHeight));

                        if (Intersects(line.SelectedArea, rect))
                        {
                            // Paragraph breaks are recorded only for lines strictly between the
                            // first and last selected line, and only when the intersecting block
                            // is the line's last child and its content item ends a paragraph. The
                            // recorded value is the global child counter k.
                            if (i != 0 && i != selectedLines.Count - 1 && j == line.Line.Children.Count - 1 && que is TextBlock)
                            {
                                var innerCI = (que.GetValue(FormattingProcessor.ContentItemProperty) as ContentItem);
                                if(FProcessor.IsParagraphEnd(innerCI))
                                {
                                    paragrapsInSelection.Add(k);
                                }
                            }
                            blocks.Add(que as TextBlock);
                        }
                    }
                    j++;
                    k++;
                }
                i++;
            }
            return blocks;
        }

        private void SetSelectionControlsVisible()
        {
            this.startSel.Visibility = Visibility.Visible;
            this.endSel.Visibility = Visibility.Visible;
            this.selectionPoligon.Visibility = Visibility.Visible;
        }

        private void SetSelectionControlsHidden()
        {
            this.startSel.Visibility = Visibility.Collapsed;
            this.endSel.Visibility = Visibility.Collapsed;
            this.selectionPoligon.Visibility = Visibility.Collapsed;
        }

        public event EventHandler SelectionIsOn;
        private void OnSelectionIsOn()
        {
            if (SelectionIsOn != null) SelectionIsOn(this, EventArgs.Empty);
        }

        public event EventHandler SelectionIsOff;
        private void OnSelectionIsOff()
        {
            if (SelectionIsOff != null) SelectionIsOff(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the flag, shows both handles and the selection polygon, and raises SelectionIsOn.
        /// DisableSelection reverses all of this.
        /// </summary>
        private void EnableSelection()
        {
            isSelectionEnabled = true;
            SetSelectionControlsVisible();
            OnSelectionIsOn();
        }

        void ShareMenuClick(object sender, EventArgs e)
        {
            (sender as SelectionMenuDispatcher).HideMenu();
            // The text is stored in the selection field because the share UI asks for data later,
            // through ShareRequestedHandler. With empty text, no share UI is shown.
            this.selection = GetSelectedText();
            if (!String.IsNullOrEmpty(this.selection))
            {
                DataTransferManager.ShowShareUI();
            }
            DisableSelection();
        }

        /// <summary>
        /// Lazily builds the menu dispatcher and subscribes its handlers only once, so later calls
        /// reuse it without doubling the subscriptions. DisableSelection also goes through here, so
        /// it can create the dispatcher too.
        /// </summary>
        SelectionMenuDispatcher GetSelectionMenuDispatcher()
        {
            if (this.selectionMenuDispatcher == null)
            {
                this.selectionMenuDispatcher = new SelectionMenuDispatcher();
                this.selectionMenuDispatcher.ShareClick += ShareMenuClick;
                this.selectionMenuDispatcher.FacebookClick += FacebookClickHandler;
                this.selectionMenuDispatcher.TwitterClick += TwitterClickHandler;
                this.selectionMenuDispatcher.DefineClick += DefineClickHandler;
                this.selectionMenuDispatcher.CopyClick += CopyClickHandler;
                this.selectionMenuDispatcher.SearchClick += SearchClickHandler;
                this.selectionMenuDispatcher.HighlightClick += HighlightMenuClickHandler;
                this.selectionMenuDispatcher.MenuBecameVisible += new EventHandler(MenuBecameVisibleHandler);
            }
            return this.selectionMenuDispatcher;
        }

        /// <summary>
        /// Showing the menu counts as an active selection, so the next tap on the main grid
        /// dismisses it instead of turning the page.
        /// </summary>
        void MenuBecameVisibleHandler(object sender, EventArgs e)
        {
            this.isSelectionEnabled = true;
        }

        void SearchClickHandler(object sender, EventArgs e)
        {
            (sender as SelectionMenuDispatcher).HideMenu();
            this.selection = GetSelectedText();
            if (!String.IsNullOrEmpty(this.selection))
            {
                // The search pane receives the selection without the trailing separator left by
                // GetSelection.
                SearchPane.GetForCurrentView().Show(this.selection.Trim());
            }
            DisableSelection();
        }

        void HighlightMenuClickHandler(object sender, EventArgs e)
        {
            (sender as SelectionMenuDispatcher).HideMenu();
            // GetSelection is called here, rather than GetSelectedText, because the flyout needs
            // the selected blocks as well as the text. This call also sets highlightStartsAt just
            // before it is passed on.
            SelectionObject selObj = GetSelection();
            this.selection = selObj.Text;
            if (!String.IsNullOrEmpty(this.selection))
            {
                var flyout = new SettingsUIManager().ShowHighlightsFlyout() as HighlightsFlyout;
                flyout.ScreenHidden += new EventHandler(HighlightHiddenHandler);
                flyout.HighlightStartsAt = highlightStartsAt;
                flyout.BookPath = this.filePath;
                flyout.SelectedText = this.selection;
                flyout.HighlightedBlocks = selObj.SelectedItems;
                // A saved highlight is forwarded to the calculator with the blocks given above.
                // When the flyout closes, ScreenHidden turns keyboard search back on.
                flyout.HighlightAdded += HighlightAddedHandler;
                SwitchKeyboardAndSearchOff();
            }
            DisableSelection();
        }

        void HighlightHiddenHandler(object sender, EventArgs e)
        {
            SwitchKeyboardAndSearchOn();
        }

        void HighlightAddedHandler(List<TextBlock> highlightedBlocks, BookMark highlightData)
        {
            calculator.AddHighlight(highlightedBlocks, highlightData);
        }

        /// <summary>
        /// Opens the highlight flyout for an existing highlight visual, the sender, so it can be
        /// edited or deleted. isHighlightClick makes MainGridTappedHandler ignore the same tap, so
        /// the page does not turn.
        /// </summary>
        void HighlightActivatedHandler(object sender, EventArgs e)
        {
            this.isHighlightClick = true;
            var flyout = new SettingsUIManager().ShowHighlightsFlyout() as HighlightsFlyout;
            flyout.ScreenHidden += new EventHandler(HighlightHiddenHandler);
            flyout.BookPath = this.filePath;
            flyout.ExistingVisual = (sender as HighlightVisual);
            flyout.HighlightDeleted += HighlightDeletedHandler;
            flyout.HighlightUpdated += HighlightUpdatedHandler;
            SwitchKeyboardAndSearchOff();
        }

        public void HighlightsRemovedHandler(int[] anchorIndexes)
        {
            calculator.RemoveHighlights(anchorIndexes);
        }

        void HighlightUpdatedHandler(object sender, HighlightVisual e)
        {
            calculator.UpdateHighlight(e);
        }

        void HighlightDeletedHandler(object sender, HighlightVisual e)
        {
            calculator.RemoveHighlight(e);
        }

        void CopyClickHandler(object sender, EventArgs e)
        {
            (sender as SelectionMenuDispatcher).HideMenu();
            this.selection = GetSelectedText();
            if (!String.IsNullOrEmpty(this.selection))
            {
                // The text is put on the system clipboard as a copy operation.
                var dataPackage = new DataPackage();
                dataPackage.RequestedOperation = DataPackageOperation.Copy;
                dataPackage.SetText(selection);
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
            }
            DisableSelection();
        }

        private async void DefineClickHandler(object sender, EventArgs e)
        {
            (sender as SelectionMenuDispatcher).HideMenu();
            this.selection = GetSelectedText();

            if (!String.IsNullOrEmpty(this.selection))
            {
                string replyStr = string.Empty;
                // The selected text is rebuilt, trimmed and escaped for use as the word query of
                // the lookup request.
                string query = Uri.EscapeDataString(GetSelectedText().Trim());
                System.Uri url = new System.Uri(string.Format("http://services.aonaware.com/DictService/DictService.asmx/Define?word={0}", query), System.UriKind.Absolute);
                if (url != null)
                {
                    HttpClient httpClient = new HttpClient();
                    string queryResult = string.Empty;

                    var stringResult = new byte[] { };
                    // Any request failure is swallowed and leaves an empty byte array. That
                    // decodes to an empty string, parsing fails, xdoc becomes null, and the
                    // fetch-error message is shown.
                    try
                    {
                        stringResult = await httpClient.GetByteArrayAsync(url);
                    }
                    catch { }

                    queryResult = System.Text.Encoding.UTF8.GetString(stringResult, 0, stringResult.Length);
                    System.Xml.Linq.XDocument xdoc;
                    try { xdoc = System.Xml.Linq.XDocument.Parse(queryResult); }
                    catch { xdoc = null; }
                    if ((xdoc != null))
                    {
                        // A response root with no child elements is reported with the parse-error
                        // message around the selected word.
                        if (!(xdoc.Root.HasElements))
                        {
                            replyStr = String.Concat(Nornelin.Localization.AppResourceManager.Current.GetString("ReaderComponent_ParseErrorString1"), this.selection, Nornelin.Localization.AppResourceManager.Current.GetString("ReaderComponent_ParseErrorString2"));
                        }
                        else
                        {
                            // Takes the first Definition's WordDefinition, collapses whitespace
                            // runs to single spaces, then strips anything that looks like a markup
                            // tag.
                            replyStr = xdoc.Descendants("Definition").First().Element("WordDefinition").Value;
                            replyStr = System.Text.RegularExpressions.Regex.Replace(replyStr, @"\s+", " ");
                            replyStr = System.Text.RegularExpressions.Regex.Replace(replyStr, @"<[^>]*>", string.Empty);
                            replyStr = System.Text.RegularExpressions.Regex.Replace(replyStr, @"^\s*$\n", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline);
                        }
                    }
                    else
                    {
                        replyStr = String.Concat(Nornelin.Localization.AppResourceManager.Current.GetString("ReaderComponent_FetchErrorString1"), this.selection, Nornelin.Localization.AppResourceManager.Current.GetString("ReaderComponent_FetchErrorString2"));
                    }
                    // The definition popup gets the trimmed text. Its Closed handler restores
                    // keyboard search, which is switched off a few lines below.
                    var flyout = new SettingsUIManager().ShowDefinitionPopup() as DefinitionPopup;
                    flyout.WordDefinition = replyStr.Trim();
                    flyout.SelectedText = GetSelectedText().Trim();
                    // The keys and type-to-search come back when the definition closes.
                    ((Windows.UI.Xaml.Controls.Primitives.Popup)flyout.Parent).Closed += (s, args) => SwitchKeyboardAndSearchOn();
                }
                SwitchKeyboardAndSearchOff();
            }
            DisableSelection();
        }


        private async void TwitterClickHandler(object sender, EventArgs e)
        {
            (sender as SelectionMenuDispatcher).HideMenu();
            this.selection = GetSelectedText();
            if (!String.IsNullOrEmpty(this.selection))
            {
                string replyStr;
                // Builds the tweet text: the trimmed, URL-encoded selection, then "page", the last
                // document page in parentheses, and a tail. The tail is a fixed promotion for DRM
                // books, or the package display name otherwise.
                var query = string.Format("{0} {1} ({2}) {3} ", TrimForTwitter(this.selection), "page", this.calculator.LastDocumentPage, this.isDRMBook ? "- get Nornelin and read more" : "- " + Package.Current.DisplayName + " on Nornelin?");
                var url = new System.Uri(string.Format("https://twitter.com/intent/tweet?text={0}&original_referer=&source=tweetbutton&related=examplemedia%3Anornelinreader", query), System.UriKind.Absolute);
                if (url != null)
                {
                    HttpClient httpClient = new HttpClient();
                    string queryResult = string.Empty;
                    var stringResult = new byte[] { };
                    try
                    {
                        stringResult = await httpClient.GetByteArrayAsync(url);
                    }
                    catch { }

                    queryResult = System.Text.Encoding.UTF8.GetString(stringResult, 0, stringResult.Length);
                    System.Xml.Linq.XDocument xdoc;
                    try { xdoc = System.Xml.Linq.XDocument.Parse(queryResult); }
                    catch { xdoc = null; }
                    if ((xdoc != null))
                    {
                        replyStr = String.Concat(Nornelin.Localization.AppResourceManager.Current.GetString("ReaderComponent_TweetPostingSuccess1"), this.selection, Nornelin.Localization.AppResourceManager.Current.GetString("ReaderComponent_TweetPostingSuccess2"));
                    }
                    else
                    {
                        replyStr = String.Concat(Nornelin.Localization.AppResourceManager.Current.GetString("ReaderComponent_TweetPostingSuccess3"), this.selection, Nornelin.Localization.AppResourceManager.Current.GetString("ReaderComponent_TweetPostingSuccess2"));
                    }
                }
            }
            DisableSelection();
        }

        /// <summary>
        /// Texts longer than 126 characters are cut to their first 125, then URL-encoded. For
        /// example, 126 characters stay whole, while 127 become 125. Encoding can make the result
        /// longer than the cut length.
        /// </summary>
        string TrimForTwitter(string initialString)
        {
            if (initialString.Length > 126)
            {
                initialString = initialString.Remove(125);
            }
            return WebUtility.UrlEncode(initialString);
        }

        private async void FacebookClickHandler(object sender, EventArgs e)
        {
        }

        void ShowFacebookFlyout(SelectionMenuDispatcher dispatcher)
        {
        }

        /// <summary>
        /// The share request started from the selection menu gets the selection, with the book's
        /// caption; the selection is shared once.
        /// </summary>
        void ShareRequestedHandler(DataTransferManager sender, DataRequestedEventArgs args)
        {
            // The selection field is set by ShareMenuClick just before the share UI opens.
            // Clearing it after use means a share started elsewhere, with no fresh selection, adds
            // no data.
            if (String.IsNullOrEmpty(this.selection))
                return;
            args.Request.Data.Properties.Title = SharingName;
            args.Request.Data.Properties.Description = SharingCaption;
            args.Request.Data.SetText(this.selection + "\r\n\r\n" + SharingCaption);
            this.selection = null;
        }

        string SharingName
        {
            get
            {
                return AppResourceManager.Current.GetString("ReaderComponent_ShareTitle");
            }
        }

        string SharingCaption
        {
            get
            {
                // The caption joins the localized "excerpt from" label, the book title, the
                // author, the current year, the site name and the protection notice, separated by
                // ". " and line breaks.
                return (AppResourceManager.Current.GetString("ReaderComponent_ExcerptFrom") + " " + calculator.BookInfo.Title + ". \r\n" + calculator.BookInfo.Author + ". \r\n"
                        + DateTime.Now.Year.ToString() + ". www.nornelin.example. \r\n" + AppResourceManager.Current.GetString("ReaderComponent_ShareProtectionNotice"));
            }
        }

        #region PROPERTIES

        public bool IsSelectionEnabled
        {
            get { return isSelectionEnabled; }
        }

        #endregion

        /// <summary>
        /// Ends a selection: resets the flag, hides the menu and handles, and empties selectedLines
        /// and lineRects, then raises SelectionIsOff. After this, GetSelection yields empty text
        /// until a new selection is made.
        /// </summary>
        public void DisableSelection()
        {
            isSelectionEnabled = false;
            GetSelectionMenuDispatcher().HideMenu();
            SetSelectionControlsHidden();
            selectedLines.Clear();
            lineRects.Clear();
            OnSelectionIsOff();
        }

        public event EventHandler PageTurningStarted;
        private void OnPageTurningStarted()
        {
            if (PageTurningStarted != null) PageTurningStarted(this, EventArgs.Empty);
        }

        /// <summary>
        /// In portrait the second page slot is checked, otherwise the first. A start index below
        /// zero (the page starts at item 0) means the first page is showing.
        /// </summary>
        bool IsBookStart()
        {
            var pgType = (this.IsPortrait) ? PageDispatcher.PageTypes.Second : PageDispatcher.PageTypes.First;
            // The page's FormattingInfo is read from the FlippingProperties attached property of
            // the current page panel.
            var ci = PageDispatcher.Current.GetPage<StackPanel>(pgType, PageDispatcher.PagePositions.Current).GetValue(FlippingProperties.AdditionalInfoProperty) as FormattingInfo;
            if (ci.PageStartIndex < 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty second page, or a content index past the last one (the page holds the last
        /// item), counts as the end of the book.
        /// </summary>
        public bool IsBookEnd()
        {
            var page = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Current);
            if (page.Children.Count == 0)
            {
                return true;
            }
            var ci = page.GetValue(FlippingProperties.AdditionalInfoProperty) as FormattingInfo;
            // A ContentIndex beyond the processor's last content index means nothing is left to
            // show on a following page.
            if (ci.ContentIndex > calculator.Processor.ContentItems.LastContentIndex)
            {
                return true;
            }
            return false;
        }

        void MainGridHoldingHandler(object sender, HoldingRoutedEventArgs e)
        {
        }

        /// <summary>
        /// The checks run in a fixed order, and each one ends the handling. A tap first dismisses a
        /// mouse or active selection, then consumes a pending highlight or footnote flag. Only
        /// after that does it turn the page by region. A tap in region None does nothing.
        /// </summary>
        void MainGridTappedHandler(object sender, TappedRoutedEventArgs e)
        {
            if (SelectionHandled())
            {
                return;
            }

            if (isHighlightClick)
            {
                isHighlightClick = false;
                return;
            }

            if (isFootnoteClick)
            {
                isFootnoteClick = false;
                return;
            }

            if (GetActionRegion(e.GetPosition(this.mainGrid)) == BookRegions.RightPage)
            {
                GoToNextPage();
                return;
            }
            if (GetActionRegion(e.GetPosition(this.mainGrid)) == BookRegions.LeftPage)
            {
                GoToPreviousPage();
                return;
            }
        }

        /// <summary>
        /// A mouse-made selection swallows exactly one tap without being dismissed. Any other
        /// active selection is dismissed by the tap. Either way, the tap does not turn the page.
        /// </summary>
        bool SelectionHandled()
        {
            if (this.selectedByMouse)
            {
                this.selectedByMouse = false;
                return true;
            }
            if (this.isSelectionEnabled)
            {
                DisableSelection();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing at the end of the book. Otherwise it raises PageTurningStarted, starts the
        /// curl at full percent and animates forward.
        /// </summary>
        private void GoToNextPage()
        {
            if (IsBookEnd())
            {
                return;
            }
            OnPageTurningStarted();
            this.percent = 1.0;
            StartAnimationForward();
        }

        private void GoToPreviousPage()
        {
            if (IsBookStart())
            {
                return;
            }

            // isMovingRight is true only while Set3rdPagePosition runs, and is reset before the
            // pages are switched and the backward animation starts. The curl starts from
            // LastPercent instead of 1.0, and currentGrid is cleared first.
            this.isMovingRight = true;
            OnPageTurningStarted();
            this.currentGrid = null;
            this.percent = LastPercent;
            Set3rdPagePosition();
            this.isMovingRight = false;
            SwitchPagesBeforeMovingBack();
            StartAnimationBack();
        }

        BookRegions GetActionRegion(Point point)
        {
            // Splits the grid at the boundary between the left and right regions. In portrait the
            // split is at three quarters of the width, otherwise at half. Example: for an 800-wide
            // grid, portrait gives 600, so X of 600 or less is the left page; landscape gives 400.
            var diff = (this.IsPortrait) ? this.mainGrid.Width / 2 + this.mainGrid.Width / 4 : this.mainGrid.Width / 2;

            // Points below or right of the grid give None. Negative coordinates are not excluded
            // and fall into the left page.
            if (point.Y > mainGrid.Height || point.X > mainGrid.Width)
            {
                return BookRegions.None;
            }
            if (point.X <= diff)
            {
                return BookRegions.LeftPage;
            }
            return BookRegions.RightPage;
        }

        /// <summary>
        /// Used around flyouts and popups, so typing goes to them instead of opening the search
        /// pane. SwitchKeyboardAndSearchOn reverses both settings.
        /// </summary>
        public void SwitchKeyboardAndSearchOff()
        {
            isKeybordEnabled = false;
            SearchPane.GetForCurrentView().ShowOnKeyboardInput = false;
        }

        public void SwitchKeyboardAndSearchOn()
        {
            isKeybordEnabled = true;
            SearchPane.GetForCurrentView().ShowOnKeyboardInput = true;
        }

        async void AttemptToShareTrialApp()
        {
        }
    }
}
