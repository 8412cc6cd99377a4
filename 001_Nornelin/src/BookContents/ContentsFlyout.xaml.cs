/*
 * Shows a book's chapter list inside a popup and reports the chosen chapter back to whoever hosts
 * it. LoadChapters fetches chapter bookmarks for a file, drops those without text, works out a
 * page number for each from its anchor index and the book's total item count, and binds the list
 * to chaptersView. Tapping an entry stores a deferred action that raises ContentsItemSelected with
 * the entry's anchor index, then closes the hosting popup. PerformAction is only invoked from the
 * popup's Closed handler, so the host is notified after the popup has gone.
 */
using Nornelin.Bookmarks;
using Nornelin.Common;
using Nornelin.Search;
using Nornelin.Utilities;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System.Display;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;

namespace Nornelin.BookContents
{
    public sealed partial class ContentsFlyout : LayoutAwarePage
    {
        public ContentsFlyout()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it; chaptersView gets its DataContext only
        /// when the bookmark query finishes, replacing any earlier list.
        /// </summary>
        public async void LoadChapters(string filePath, int totalItemsCount)
        {
            var chapterDetails = new List<BookMarkEx>();
            var bookMarks = await new BookmarkManager(filePath).GetBookBoundBookmarks(filePath, BookMarkType.Chapter);

            // to get Page number we should call ContentNavigationUtilities.PageStartIndexToPage
            foreach(var bookmark in bookMarks)
            {
                // skip those bookmarks which doesn't have any content
                if(String.IsNullOrEmpty(bookmark.Content))
                {
                    continue;
                }
                
                // The page number is truncated to int from whatever PageStartIndexToPage returns.
                // AnchorIndex is kept too, because a selection reports the anchor rather than the
                // page.
                chapterDetails.Add(new BookMarkEx()
                {
                    BookFilePath = bookmark.BookFilePath,
                    BookmarkType = bookmark.BookmarkType,
                    Content = bookmark.Content,
                    PageNumber = (int)ContentNavigationUtilities.PageStartIndexToPage(bookmark.AnchorIndex, totalItemsCount),
                    AnchorIndex= bookmark.AnchorIndex
                });
            }

            chaptersView.DataContext = chapterDetails;
        }

        
    #region NavigationHelper registration

        /// <summary>
        /// LoadState and SaveState are empty, so the flyout keeps nothing across suspension; the
        /// chapter list has to be loaded again through LoadChapters.
        /// </summary>
        protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
        }

        /// <summary>
        /// Preserves state associated with this page in case the application is suspended or the
        /// page is discarded from the navigation cache.  Values must conform to the serialization
        /// requirements of <see cref="SuspensionManager.SessionState"/>.
        /// </summary>
        /// <param name="pageState">An empty dictionary to be populated with serializable state.</param>
        protected override void SaveState(Dictionary<String, Object> pageState)
        {
        }

        #endregion

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        private void ClosePopup()
        {
            var window = this.Parent as Popup;
            // Subscribing to Closed here is what makes the stored action run only once the popup
            // has actually closed.
            window.Closed += PopupClosedHandler;
            if (window != null)
            {
                window.IsOpen = false;
            }
        }

        private async void PopupClosedHandler(object sender, object e)
        {
            // Closing before any entry was tapped leaves ActionToPerform null, so nothing is
            // raised.
            if(ActionToPerform!=null)
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, PerformAction);
            }
        }

        #region Notify the parent about the selected contents item

        public delegate void ContentsItemSelectedHandler(Int32 index);
        public event ContentsItemSelectedHandler ContentsItemSelected;
        /// <summary>
        /// Passes the chapter's anchor index to subscribers; with no subscribers the selection is
        /// dropped.
        /// </summary>
        private void OnContentsItemSelected(Int32 index)
        {
            if (ContentsItemSelected != null)
            {
                ContentsItemSelected(index);
            }
        }

        #endregion

        private void ItemSelectedHandler(object sender, TappedRoutedEventArgs e)
        {
            // The selection is captured in a closure instead of being raised at once, so it fires
            // after the popup closes. The tapped sender must be a StackPanel whose DataContext is
            // a BookMarkEx.
            ActionToPerform = () =>
                {
                    OnContentsItemSelected(((sender as StackPanel).DataContext as BookMarkEx).AnchorIndex);
                };

            ClosePopup();
        }

        private System.Action ActionToPerform { get; set; }
        private void PerformAction()
        {
            ActionToPerform();
        }
    }
}
