using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.AppRatring;
using Nornelin.Common;
using Nornelin.Launch;
using Nornelin.DataModel;
using Nornelin.DataModel.Objects;
using Nornelin.InAppPurchases;
using Nornelin.Search;
using Nornelin.Stores;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.ApplicationModel.Activation;
using Windows.Storage.Pickers;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin
{
    /// <summary>
    /// The start page: the bookshelf groups of BookShelfDataSource. A book opens in the reading
    /// page, a catalog in the store page; the add-book tile imports the files the reader picks,
    /// "Add catalog" puts a predefined catalog on the list; a search goes to the library.
    /// Opening it counts the day for the prompt to rate the app. A trial shows the band to buy the
    /// app, and imports in progress show their shortcut.
    /// </summary>
    public sealed partial class GroupedItemsPage : LayoutAwarePage, ISearchCompatible
    {
        public GroupedItemsPage()
        {
            this.InitializeComponent();
            trialBand.Visibility = InAppManager.Current.IsTrial ? Visibility.Visible : Visibility.Collapsed;
            catalogsList.ItemsSource = StoresDataSource.ActiveStores;
        }

        /// <summary>
        /// A catalog chosen from the full list opens as its tile does.
        /// </summary>
        private void CatalogSelectedHandler(object sender, SelectionChangedEventArgs e)
        {
            var store = catalogsList.SelectedItem as IStore;
            if (store != null)
                Frame.Navigate(typeof(StorePage), store.Id.ToString());
        }

        private void LibraryClickHandler(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(LibraryPage2));
        }

        /// <summary>
        /// The predefined catalogs, to add one to the active list.
        /// </summary>
        private async void AddCatalogClickHandler(object sender, RoutedEventArgs e)
        {
            var menu = new MenuFlyout();
            foreach (var store in await new PredefinedStoreManager().GetList())
            {
                var item = new MenuFlyoutItem { Text = store.Name };
                item.Click += async (s, args) =>
                {
                    if (await new StoresManager().AddPredefinedCatalogInActiveStores(store))
                        await BookShelfDataSource.ReloadStores();
                };
                menu.Items.Add(item);
            }
            menu.ShowAt((FrameworkElement)sender);
        }

        private void AppPurchasedHandler(object sender, EventArgs e)
        {
            trialBand.Visibility = Visibility.Collapsed;
        }

        protected override void LoadState(object navigationParameter, Dictionary<string, object> pageState)
        {
            groupedItemsViewSource.Source = BookShelfDataSource.GetGroups((string)navigationParameter);
            var appRating = new AppRatingManager();
            appRating.IncreaseActiveDaysCounter();
            appRating.ShowRatingIfApplicable();
        }

        /// <summary>
        /// The library searches for the start page.
        /// </summary>
        public void HandleSearch(string query)
        {
            Frame.Navigate(typeof(LibraryPage2), query);
        }

        public void HandleSearchByTyping(string query)
        {
            HandleSearch(query);
        }

        private async void ItemClickHandler(object sender, ItemClickEventArgs e)
        {
            var cover = (BookCover)e.ClickedItem;
            if (cover.CustomActionId == "AddBook")
            {
                var picker = new FileOpenPicker();
                foreach (var type in new[] { ".fb2", ".epub", ".txt", ".zip" })
                    picker.FileTypeFilter.Add(type);
                var files = await picker.PickMultipleFilesAsync();
                // Imported as the files the app is opened with.
                ((App)Application.Current).AddImports(files.ToList(), ApplicationExecutionState.Running);
            }
            else if (cover.CustomActionId != null && cover.CustomActionId.StartsWith("store_"))
            {
                Frame.Navigate(typeof(StorePage), cover.CustomActionId.Substring("store_".Length));
            }
            else if (!string.IsNullOrEmpty(cover.FilePath))
            {
                // Opened the way a launch opens a book, which also syncs.
                await new LaunchManager().OpenBook(Path.GetFileNameWithoutExtension(cover.FilePath));
            }
        }
    }
}
