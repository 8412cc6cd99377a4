using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

using Nornelin.Common;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.UI.Core;
using Nornelin.DataModel.Objects;

namespace Nornelin.BooksManagement
{
    public sealed partial class DuplicatesFlyout : LayoutAwarePage
    {
        public DuplicatesFlyout()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Call before opening the popup. Each call replaces the whole item source.
        /// </summary>
        public void FillData()
        {
            // Copying into a new List gives the ListView a snapshot, so duplicates added later
            // don't appear until FillData runs again. A null Duplicates makes AddRange throw.
            var bookCoverList = new List<BookCover>();
            bookCoverList.AddRange(ImportingUIDispatcher.Current.Duplicates);
            this.DuplicatesListView.ItemsSource = bookCoverList;
        }

        /// <summary>
        /// Populates the page with content passed during navigation. Any saved state is also
        /// provided when recreating a page from a prior session.
        /// </summary>
        /// <param name="navigationParameter">The parameter value passed to
        /// <see cref="Frame.Navigate(Type, Object)"/> when this page was initially requested.
        /// </param>
        /// <param name="pageState">A dictionary of state preserved by this page during an earlier
        /// session.  This will be null the first time a page is visited.</param>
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

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }
        private void ClosePopup()
        {
            // Closing works only when this page is the Popup's direct child. Hosted anywhere else,
            // Parent is not a Popup and the back button does nothing.
            Popup p = this.Parent as Popup;
            if (p != null)
            {
                p.IsOpen = false;
            }
        }
    }
}
