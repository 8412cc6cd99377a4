using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.AppResuming;
using Nornelin.BooksManagement;
using Nornelin.Common;
using Nornelin.DataModel;
using Nornelin.DataModel.Objects;
using Nornelin.DataModel.Virtualization;
using Nornelin.Controls.Popups;
using Nornelin.Launch;
using Nornelin.Localization;
using Nornelin.Search;
using Nornelin.Stores.Cloud;
using Nornelin.Api.Data.Models;
using System.IO;
using Nornelin.Settings;
using Reader.Functional.Processors;
using Reader.Shared.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin.Stores
{
    /// <summary>
    /// A catalog of the active list (its id is the navigation parameter): its folders open in
    /// place, its books download into the library, and a search goes to the catalog. A catalog,
    /// not the account, can be taken off the list.
    /// </summary>
    public sealed partial class StorePage : LayoutAwarePage, ISearchCompatible
    {
        private VirtualizedList list;
        private Store store;

        public StorePage()
        {
            this.InitializeComponent();
        }

        protected override async void LoadState(object navigationParameter, Dictionary<string, object> pageState)
        {
            int id = int.Parse((string)navigationParameter);
            var stores = new ActiveStoreManager();
            store = (await stores.GetList()).First(item => item.Id == id);
            // The start page shows the catalogs last opened.
            store.LastOpened = DateTime.Now;
            await stores.Update(store);
            storeName.Text = store.Name ?? "";
            // Catalogs can be added back from the predefined list; the account can't.
            removeButton.Visibility = store.ProcessorType == typeof(NornelinProcessor).AssemblyQualifiedName ? Visibility.Collapsed : Visibility.Visible;
            // A store that must be signed in to goes to its sign-in page first, on a new visit
            // only, so coming back from that page shows the store.
            if (pageState == null && store.MustSignIn && string.IsNullOrEmpty(store.UserName))
            {
                Frame.Navigate(typeof(StoreSignInPage), new ObjectSerializer().SerializeParameters(new object[] { store }));
                return;
            }
            list = new VirtualizedList { Processor = StoreProcessorFactory.GetProcessor(store) };
            itemGridView.ItemsSource = list;
            list.InitializeData();
        }

        private async void ItemClickHandler(object sender, ItemClickEventArgs e)
        {
            var item = (IStoreItem)e.ClickedItem;
            if (item.ItemType != StoreItemType.Book)
            {
                list.SendFolderRequest(item);
                return;
            }
            var cloudItem = item as NornelinStoreItem;
            // A book of the account that is in the library already opens.
            var local = cloudItem != null ? await new BookInfoManager().GetByUID(item.UID) : null;
            if (local != null)
            {
                await new LaunchManager().OpenBook(Path.GetFileNameWithoutExtension(local.FilePath));
                return;
            }
            // A paid book of a catalog that sells in the browser opens its purchase page there,
            // after the catalog's message when it has one.
            if (!string.IsNullOrEmpty(item.Cost) && (store.PurchasesInBrowser || store.PurchasesInExtBrowser))
            {
                var page = new Uri(list.Processor.GeneratePurchasePage(item));
                if (string.IsNullOrEmpty(store.MessageBeforePurchase))
                    await Windows.System.Launcher.LaunchUriAsync(page);
                else
                    DialogManager.ShowYesNoMessage(store.Name, AppResourceManager.Current.GetString(store.MessageBeforePurchase), async (s, result) =>
                    {
                        if (result == DialogManager.Result.FirstButton)
                            await Windows.System.Launcher.LaunchUriAsync(page);
                    });
                return;
            }
            var director = App.Director;
            // A catalog's book is known by its address, so a new download replaces the old copy;
            // an account's book keeps its id, which the sync matches.
            var cover = new BookCover
            {
                FilePath = item.BookUrl,
                UniqueIdentifier = cloudItem != null ? item.UID : item.BookUrl,
                ContentType = item.ContentType,
                Title = item.Name,
                Author = item.Author,
                Description = item.Description,
                Version = item.Version,
                SynchronizationEnabled = cloudItem != null && cloudItem.SynchronizationEnabled
            };
            // An account's book carries the account's data for it.
            if (cloudItem != null)
                new NornelinAssistant().SetDownloadData(cover, (ApiBook)cloudItem.CustomData);
            director.AddDownload(cover);
            new SettingsUIManager().ShowDownloads();
        }

        /// <summary>
        /// Takes the catalog off the active list, with what it cached, and goes back.
        /// </summary>
        private async void RemoveClickHandler(object sender, RoutedEventArgs e)
        {
            await new ActiveStoreManager().DeleteList(new StoreCollection { store });
            await BookShelfDataSource.ReloadStores();
            if (Frame.CanGoBack)
                Frame.GoBack();
        }

        private void BackClickHandler(object sender, RoutedEventArgs e)
        {
            if (list != null && list.Processor.CanGoBack)
                list.GoBack();
            else if (Frame.CanGoBack)
                Frame.GoBack();
        }

        public void HandleSearch(string query)
        {
            list.SendSearchRequest(query);
        }

        public void HandleSearchByTyping(string query)
        {
            // The catalog is asked when the query is submitted, not on every key.
        }
    }
}
