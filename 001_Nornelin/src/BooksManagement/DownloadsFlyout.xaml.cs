/*
 * Lists the importing dispatcher's items and closes its host popup when that list empties or back
 * is clicked. On load it binds the view to the dispatcher's shared collection and watches it for
 * changes.
 */
using Nornelin.Common;
using Nornelin.DataModel.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.BooksManagement
{
    public sealed partial class DownloadsFlyout : LayoutAwarePage
    {
        public DownloadsFlyout()
        {
            InitializeComponent();
            Loaded += LoadedHandler;
        }

        ObservableCollection<BookCover> itemsSource;

        void LoadedHandler(object sender, RoutedEventArgs e)
        {
            itemsSource = ImportingUIDispatcher.Current.Items;
            itemsSource.CollectionChanged += CollectionChangedHandler;
            downloadsView.DataContext = ImportingUIDispatcher.Current.Items;
        }

        void CollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change that leaves the shared collection empty, whether a removal or a clear,
            // closes the popup.
            if (itemsSource.Count == 0)
                ClosePopup();
        }

        protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
       
        }

        protected override void SaveState(Dictionary<String, Object> pageState)
        {
        
        }

        /// <summary>
        /// Needs LoadedHandler to have run first, since itemsSource is set there; items are
        /// appended to the dispatcher's shared collection itself.
        /// </summary>
        void LoadDownloadItems(IEnumerable<BookCover> items)
        {
            foreach (BookCover item in items)
                itemsSource.Add(item);
        }

        void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        void ClosePopup()
        {
            // Does nothing unless the page's parent is a Popup.
            Popup p = Parent as Popup;
            if (p != null)
                p.IsOpen = false;
        }
    }
}
