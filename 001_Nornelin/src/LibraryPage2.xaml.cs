using Nornelin.AppResuming;
using Nornelin.Common;
using Nornelin.DataModel;
using Nornelin.DataModel.Objects;
using Nornelin.Events;
using Nornelin.Search;
using Nornelin.Settings;
using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Controls;

namespace Nornelin
{
    /// <summary>
    /// The library: all books, grouped and sorted as ContentSettings.LibrarySortingMethod says,
    /// or the books that match a search query.
    /// </summary>
    public sealed partial class LibraryPage2 : LayoutAwarePage, ISearchCompatible
    {
        public LibraryPage2()
        {
            this.InitializeComponent();
            sortingOptions.ItemsSource = new SortingOptionsCollection();
            EventManager.Current.LibraryReloadingNeeded += LibraryReloadingNeededHandler;
        }

        protected override void LoadState(object navigationParameter, Dictionary<string, object> pageState)
        {
            var query = navigationParameter as string;
            if (query != null)
                HandleSearch(query);
            else
                ShowGroups();
        }

        public void HandleSearch(string query)
        {
            LibraryDataSource2.Filter = query;
            groupedItemsViewSource.Source = LibraryDataSource2.FAZGroups;
        }

        public void HandleSearchByTyping(string query)
        {
            HandleSearch(query);
        }

        private void ShowGroups()
        {
            switch ((SortingOptions)ContentSettings.Instance.LibrarySortingMethod)
            {
                case SortingOptions.SortAlphabetically_A_Z: groupedItemsViewSource.Source = LibraryDataSource2.AZGroups; break;
                case SortingOptions.SortAlphabetically_Z_A: groupedItemsViewSource.Source = LibraryDataSource2.ZAGroups; break;
                case SortingOptions.SortByLastOpened_RecentFirst: groupedItemsViewSource.Source = LibraryDataSource2.LastOpenedDscGroups; break;
                case SortingOptions.SortByLastOpened_OldFirst: groupedItemsViewSource.Source = LibraryDataSource2.LastOpenedAscGroups; break;
                case SortingOptions.GroupByAuthor: groupedItemsViewSource.Source = LibraryDataSource2.AuthorGroups; break;
                case SortingOptions.GroupByGenre: groupedItemsViewSource.Source = LibraryDataSource2.GenreGroups; break;
                case SortingOptions.ShowNewOnly: groupedItemsViewSource.Source = LibraryDataSource2.NewGroups; break;
                case SortingOptions.GroupByCategory: groupedItemsViewSource.Source = LibraryDataSource2.Categories; break;
                default: groupedItemsViewSource.Source = LibraryDataSource2.AlphabetGroups; break;
            }
        }

        private void SortingChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            ContentSettings.Instance.LibrarySortingMethod = (int)((SortingOption)sortingOptions.SelectedItem).Id;
            ShowGroups();
        }

        private void LibraryReloadingNeededHandler(object sender, EventArgs e)
        {
            LibraryDataSource2.ReLoadGroups();
            ShowGroups();
        }

        private void ItemClickHandler(object sender, ItemClickEventArgs e)
        {
            Frame.Navigate(typeof(ReadingPage), new ObjectSerializer().SerializeParameters(new object[] { (BookCover)e.ClickedItem }));
        }
    }
}
