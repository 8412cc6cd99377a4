using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.Categories;
using Nornelin.Common;
using Nornelin.Launch;
using Nornelin.DataModel;
using Nornelin.DataModel.Objects;
using Nornelin.Events;
using Nornelin.Search;
using Nornelin.Ratings;
using Nornelin.Settings;
using Nornelin.Sync;
using Nornelin.TilesAndNotifications;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin
{
    /// <summary>
    /// The library: all books, grouped and sorted as ContentSettings.LibrarySortingMethod says,
    /// or the books that match a search query. The selected books can be deleted, put in
    /// categories, synchronized, pinned to the start screen and rated.
    /// </summary>
    public sealed partial class LibraryPage2 : LayoutAwarePage, ISearchCompatible
    {
        public LibraryPage2()
        {
            this.InitializeComponent();
            sortingOptions.ItemsSource = new SortingOptionsCollection();
            EventManager.Current.LibraryReloadingNeeded += LibraryReloadingNeededHandler;
            ContentSettings.Instance.UseEmbeddedCoverChanged += LibraryReloadingNeededHandler;
        }

        protected override void LoadState(object navigationParameter, Dictionary<string, object> pageState)
        {
            var query = navigationParameter as string;
            if (query != null)
            {
                HandleSearch(query);
                return;
            }
            // The stored choice is shown selected; selecting it shows its groups.
            sortingOptions.SelectedItem = ((SortingOptionsCollection)sortingOptions.ItemsSource).FirstOrDefault(option => (int)option.Id == ContentSettings.Instance.LibrarySortingMethod);
            if (sortingOptions.SelectedItem == null)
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

        private void BackClickHandler(object sender, RoutedEventArgs e)
        {
            GoBackOrHome();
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

        private List<BookCover> SelectedBooks
        {
            get { return itemGridView.SelectedItems.Cast<BookCover>().ToList(); }
        }

        private async void DeleteClickHandler(object sender, RoutedEventArgs e)
        {
            var manager = new BookInfoManager();
            foreach (var cover in SelectedBooks)
            {
                var book = await manager.Get(cover.FilePath);
                if (book != null)
                    await manager.DeleteBook(book);
            }
            EventManager.Current.ActivateLibraryReloadingNeeded();
            await BookShelfDataSource.RelodRecentItems();
        }

        private void CategoriesClickHandler(object sender, RoutedEventArgs e)
        {
            CategoriesLauncher.OpenCategoriesFlyout(SelectedBooks);
        }

        /// <summary>
        /// One book's sync is turned on or off; several books have it turned on.
        /// </summary>
        private void SyncClickHandler(object sender, RoutedEventArgs e)
        {
            var books = SelectedBooks;
            if (books.Count == 1)
                new SyncAssistant(books[0], null).HandleSyncClick();
            else
                new SyncAssistantMultipleItems(books).AttemptToEnableSync();
        }

        private async void PinClickHandler(object sender, RoutedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            var origin = button.TransformToVisual(null).TransformPoint(new Point());
            var manager = new TilesManager();
            var rect = new Rect(origin, new Size(button.ActualWidth, button.ActualHeight));
            // A pinned book is unpinned.
            foreach (var cover in SelectedBooks.Take(1))
            {
                if (manager.TileExists(cover.FilePath))
                    await manager.DeleteTile(cover.FilePath, rect);
                else
                    await manager.CreateBookTile(cover, rect);
            }
        }

        private void RateClickHandler(object sender, RoutedEventArgs e)
        {
            foreach (var cover in SelectedBooks.Take(1))
                new RatingAssistant().ShowRatingNotification(cover);
        }

        /// <summary>
        /// A book opens the way a launch opens it, which also syncs.
        /// </summary>
        private async void ItemClickHandler(object sender, ItemClickEventArgs e)
        {
            var book = e.ClickedItem as BookCover;
            // The genre and category overviews hold an empty placeholder in each group.
            if (book == null)
                return;
            await new LaunchManager().OpenBook(Path.GetFileNameWithoutExtension(book.FilePath));
        }

        /// <summary>
        /// A genre or category of the overview shows its books. Fetching one group replaces the
        /// cached overview, so the groups are reloaded the next time they are shown.
        /// </summary>
        private async void GroupClickHandler(object sender, RoutedEventArgs e)
        {
            var group = (LibraryGroup)((FrameworkElement)sender).DataContext;
            var category = group.State as Category;
            if (category != null)
                groupedItemsViewSource.Source = await LibraryDataSource2.GetOneCategoryGroup(category);
            else if (ContentSettings.Instance.LibrarySortingMethod == (int)SortingOptions.GroupByGenre)
                groupedItemsViewSource.Source = await LibraryDataSource2.GetOneGenreGroup(group.Title);
            else
                return;
            LibraryDataSource2.ReLoadGroups();
        }
    }
}
