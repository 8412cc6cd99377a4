/*
 * A popup page that lists a book's bookmarks or highlights sorted by anchor index and has two
 * modes, told apart by the list's SelectionMode: None means tap to navigate, Multiple means edit
 * and delete. LoadBookmarks must run first, because it sets filePath and sortedList, which the
 * cancel and delete paths read. A tap in navigate mode closes the hosting Popup and raises
 * BookmarkSelected with the item's anchor index. Delete removes each selected item through
 * BookmarkManager, then raises BookmarkDeleted and HighlightsRemoved with the removed anchor
 * indexes.
 */
using Nornelin.Localization;
using Nornelin.Utilities;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using System.Collections.Generic;
using System;
using System.Linq;
using Windows.UI.Xaml;
using Client.ELNONIX;
using Windows.UI.Xaml.Controls;
using Windows.UI.Core;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Controls.Primitives;
using Reader.Functional;

namespace Nornelin.Bookmarks
{
    // Cancel button should exit without any action
    public sealed partial class BookmarksFlyout : Common.LayoutAwarePage
    {
        /// <summary>
        /// Set by LoadBookmarks; the delete path builds its BookmarkManager from it.
        /// </summary>
        private string filePath = null;
        /// <summary>
        /// Stays null until LoadBookmarks assigns it, and CancelEditingMode and the delete handler
        /// dereference it.
        /// </summary>
        private List<BookMarkEx> sortedList = null;

        public BookmarksFlyout()
        {
            this.InitializeComponent();
            // The handler enables the delete button only while the list is in edit mode.
            this.bookmarksView.SelectionChanged += this.SelectionChangedHandler;
        }
        
        /// <summary>
        /// Loading and displaying Bookmarks or Highlights
        /// </summary>
        /// <param name="filePath">path to the book associated with bookmarks/highlights</param>
        /// <param name="totalItemsCount">total number of items to calculate the percentage</param>
        /// <param name="type">Bookmark or Highlight</param>
        public async void LoadBookmarks(string filePath, int totalItemsCount, BookMarkType type)
        {
            // Only highlights swap the template and header; bookmarks keep the defaults set in
            // XAML.
            if (type == Client.ELNONIX.Objects.BookMarkType.Highlight)
            {
                this.bookmarksView.ItemTemplate = this.Resources["HighlightTemplate"] as DataTemplate;            
                this.HeaderBlock.Text = AppResourceManager.Current.GetString("Bookmarks_Page_Highlights_Header");
            }

            this.filePath = filePath;

            // This local shadows the field, which gets the sorted copy further down.
            List<BookMarkEx> sortedList = new List<BookMarkEx>();
         
           List<BookMark> list = await new BookmarkManager(filePath).GetBookBoundBookmarks(filePath, type);
           foreach (BookMark m in list)
           {
               // Entries with null or empty Content are left out, so they never appear here and
               // can't be deleted from this view.
               if (!String.IsNullOrEmpty(m.Content))
               {
                   // Content and Note get a leading space, and a null Note becomes " " because
                   // String.Concat treats null as empty. OriginalItem keeps the manager's own
                   // record, so Delete later receives that object rather than this display copy.
                   sortedList.Add(new BookMarkEx()
                   {
                       BookFilePath = m.BookFilePath,
                       BookmarkType = m.BookmarkType,
                       Content = String.Concat(" ", m.Content),
                       Color = m.Color,
                       Note = String.Concat(" ", m.Note),
                       PageNumber = (int)ContentNavigationUtilities.PageStartIndexToPage(m.AnchorIndex, totalItemsCount),
                       AnchorIndex = m.AnchorIndex,
                       OriginalItem = m
                   });
               }
           }
            
           // OrderBy is a stable sort, so bookmarks with the same anchor keep the order the
           // manager returned them in.
           this.sortedList = sortedList.OrderBy<BookMarkEx, int>(bx => bx.AnchorIndex).ToList(); ;
            this.bookmarksView.DataContext = this.sortedList;
            // Edit is hidden when the list is empty, since there is nothing to select.
            if (this.sortedList.Count == 0)
            {
                this.buttonEdit.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }
            else
            {
                this.buttonEdit.Visibility = Windows.UI.Xaml.Visibility.Visible;
            }
        }
        
        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// levere to colse popup
        /// </summary>
        private void ClosePopup()
        {
            // If the page isn't hosted directly in a Popup, nothing closes.
            Popup popup = this.Parent as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        public event BookmarkSelectedHandler BookmarkSelected;

        public delegate void BookmarkSelectedHandler(int index);

        private void OnBookmarkSelected(int index)
        {
            if (this.BookmarkSelected != null)
            {
                this.BookmarkSelected(index);
            }
        }

        private async void ItemSelectedHandler(object sender, TappedRoutedEventArgs e)
        {
            // In edit mode a tap only selects the item and does not navigate.
            if (this.bookmarksView.SelectionMode == ListViewSelectionMode.None)
            {
                // The popup closes first, and the event is queued on the dispatcher, so
                // subscribers run after the popup has closed. The cast assumes the tapped element
                // is a StackPanel whose DataContext is a BookMarkEx.
                ClosePopup();
                await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    OnBookmarkSelected(((sender as StackPanel).DataContext as BookMarkEx).AnchorIndex);
                });
            }
        }

        private void SetEditingMode()
        {            
            this.buttonEdit.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            this.buttonCancel.Visibility = Windows.UI.Xaml.Visibility.Visible;
            this.buttonDelete.Visibility = Windows.UI.Xaml.Visibility.Visible;
            // Multiple selection is what marks edit mode for the tap and selection handlers.
            this.bookmarksView.SelectionMode = ListViewSelectionMode.Multiple;
        }

        private void CancelEditingMode()
        {     
            // Edit comes back only if items remain, so after everything is deleted it stays
            // hidden.
            if (this.sortedList.Count > 0)
            {
                this.buttonEdit.Visibility = Windows.UI.Xaml.Visibility.Visible;
            }
            this.buttonCancel.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            this.buttonDelete.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            this.bookmarksView.SelectionMode = ListViewSelectionMode.None;
        }

        private void ButtonEditClickHandler(object sender, RoutedEventArgs e)
        {
            SetEditingMode();
        }

        private void ButtonCancelClickHandler(object sender, RoutedEventArgs e)
        {
            CancelEditingMode();
        }
                
        public event EventHandler BookmarkDeleted;

        private void OnBookmarkDeleted()
        {
            if (this.BookmarkDeleted != null)
            {
                this.BookmarkDeleted(this, EventArgs.Empty);
            }
        }

        public event RemovedAnchorIndexesHandler HighlightsRemoved;

        public delegate void RemovedAnchorIndexesHandler(int[] anchorIndexes);

        public void OnHighlightsRemoved(int[] anchorIndexes)
        {
            if (this.HighlightsRemoved != null)
            {
                this.HighlightsRemoved(anchorIndexes);
            }
        }

        private async void ButtonDeleteClickHandler(object sender, RoutedEventArgs e)
        {
            // Disabled during the awaited deletes to stop repeat clicks; only
            // SelectionChangedHandler turns it back on.
            this.buttonDelete.IsEnabled = false;

            List<int> anchorIndexes = new List<int>();

            BookmarkManager manager = new BookmarkManager(this.filePath);
            // Deletes are awaited one at a time, and anchor indexes are collected in selection
            // order.
            foreach (BookMarkEx marker in this.bookmarksView.SelectedItems)
            {
                anchorIndexes.Add(marker.AnchorIndex);

                await manager.Delete(marker.OriginalItem);

                this.sortedList.Remove(marker);
            }
            // A List raises no change notifications, so the context is cleared and then set again
            // to force a rebind; assigning the same reference again would not refresh the view.
            this.bookmarksView.DataContext = null;
            this.bookmarksView.DataContext = this.sortedList;

            // Both events fire once per click, and HighlightsRemoved fires whether the list shows
            // bookmarks or highlights. Edit mode is not left here.
            OnBookmarkDeleted();

            OnHighlightsRemoved(anchorIndexes.ToArray());
        }

        private void SelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
           // While in navigate mode, selection changes do not touch the delete button.
           if ( this.bookmarksView.SelectionMode != ListViewSelectionMode.None)
            {
                if (this.bookmarksView.SelectedItems.Count > 0)
                {
                    this.buttonDelete.IsEnabled = true;
                }
                else
                {
                    this.buttonDelete.IsEnabled = false;
                }
            }
        }
    }
}
