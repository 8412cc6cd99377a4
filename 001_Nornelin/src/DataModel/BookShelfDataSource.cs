/*
 * Holds the home page's tile groups in one shared instance and fills them from the local book
 * list, the active store list and, through the in-app manager, offer items. The static methods all
 * route to that instance, which is created on first use of the class; its constructor subscribes
 * to language and cover-setting changes and starts building the groups without waiting. Reloads
 * rebuild tile lists through GetRecentItems and GetSources, and the group getters reach groups by
 * their position in AllGroups.
 */
using Nornelin.DataModel.Objects;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Client.ELNONIX;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Nornelin.Localization;
using Nornelin.SampleBooks;
using Nornelin.Stores;
using Nornelin.InAppPurchases;

namespace Nornelin.DataModel
{
    public class BookShelfDataSource
    {
        /// <summary>
        /// Set while a recent-items reload runs, so a call that arrives meanwhile returns at once
        /// and does no reload of its own.
        /// </summary>
        private bool isReloadingRecent = false;
        private static BookShelfDataSource _bookShelfDataSource = new BookShelfDataSource();
        private ObservableCollection<FrontPageGroup> _allGroups = new ObservableCollection<FrontPageGroup>();
        public ObservableCollection<FrontPageGroup> AllGroups {
            get { return this._allGroups; }
        }
        
        public static IEnumerable<FrontPageGroup> GetGroups(string uniqueId)
        {
            // Any id other than "AllGroups" throws ArgumentException.
            if (!uniqueId.Equals("AllGroups")) throw new System.ArgumentException("Only 'AllGroups' is supported as a collection of groups");

            return _bookShelfDataSource.AllGroups;
        }
        
        public static FrontPageGroup GetGroup(string uniqueId)
        {
            // Returns null both when no group matches and when several share the id.
            var matches = _bookShelfDataSource.AllGroups.Where((group) => group.UniqueId.Equals(uniqueId));
            if (matches.Count() == 1) return matches.First();
            return null;
        }
        
        public static BookCover GetItem(string uniqueId)
        {
            // Searches the tiles of every group, so ids must be unique across groups for a match
            // to be returned.
            var matches = _bookShelfDataSource.AllGroups.SelectMany(group => group.Items).Where((item) => item.UniqueIdentifier.Equals(uniqueId));
            if (matches.Count() == 1) return matches.First();
            return null;
        }
        
        private async void BuildGroups() {
            var bookShelfGroup = new FrontPageGroup()
            {
                Title = "my bookshelf",
                Description = "books stored on your device",
                
            };
            var sourcesGroup = new FrontPageGroup()
            {
                Title = "book sources",
                Description = "places where you can get books",
                UniqueId = "book_sources"
            };

            var offersGroup = new FrontPageGroup()
            {
                Title = AppResourceManager.Current.GetString("Home_Store"),
                Description = "",
                UniqueId = "store",
            };
            // Sample books are added before the first reload, so they are counted in the bookshelf
            // title and can appear as tiles.
            await SampleBooksManager.Current.AddSampleBooksIfNeeded();
            // The order of these two adds fixes the positions that CurrentRecentGroup (0) and
            // CurrentSourcesGroup (1) read.
            AllGroups.Add(bookShelfGroup);
            AllGroups.Add(sourcesGroup);
            await RelodRecentItemsAsync();
            await ReloadSouresInt();
        }
        /// <summary>
        /// BuildGroups runs without being awaited, so the constructor returns while AllGroups is
        /// still empty or partly filled.
        /// </summary>
        public BookShelfDataSource()
        {
            AppResourceManager.Current.UILanguageChanged += UILanguageChangedHandler;
            Nornelin.Settings.ContentSettings.Instance.UseEmbeddedCoverChanged += UseEmbeddedCoverChangedHandler;
            BuildGroups();
        }

        private async void UseEmbeddedCoverChangedHandler(object sender, EventArgs e)
        {
            // Every tile is built anew: a reload keeps the tiles of books already shown.
            CurrentRecentGroup.Items.Clear();
            await RelodRecentItemsAsync();
        }

        private async void UILanguageChangedHandler(object sender, EventArgs e)
        {
            // Items are reinitialized before the reloads so that rebuilt tiles take their text
            // from the new language.
            InAppManager.Current.ReinitializeItems();
            await RelodRecentItems();
            await ReloadStores();
            await ReloadOffers();
        }

        private Nornelin.DataModel.Objects.FrontPageGroup CurrentRecentGroup{
            get{
                // Throws if read before BuildGroups has added the bookshelf group.
                return AllGroups[0];
            }
        }
        private Nornelin.DataModel.Objects.FrontPageGroup CurrentSourcesGroup{
            get{
                return AllGroups[1];
            }
        }
        private Nornelin.DataModel.Objects.FrontPageGroup CurrentOffersGroup{
            get{
                return AllGroups[2];
            }
        }
        
        public async Task RelodRecentItemsAsync()
        {
            if (isReloadingRecent) return;
            isReloadingRecent = true;
            try
            {
                // Merges the new tiles into the shown collection in place, so tiles whose id is
                // unchanged stay the same objects and only get their Categories refreshed.
                var currentRecentGroup = CurrentRecentGroup;
                var items=await GetRecentItems(currentRecentGroup);
                for (int i = 0; i < items.Count; i++)
                {
                    if (i < currentRecentGroup.Items.Count)
                    {
                        // The add button is always swapped, so its localized title is renewed.
                        // Example: shown [A, B, C, AddButton], new [A, D, AddButton]: A keeps its
                        // tile, B becomes D, C becomes the new AddButton, and the loop below drops
                        // the old AddButton.
                        if (!currentRecentGroup.Items[i].UniqueIdentifier.Equals(items[i].UniqueIdentifier) || items[i].UniqueIdentifier.Equals("AddButton"))
                        {
                            currentRecentGroup.Items.RemoveAt(i);
                            currentRecentGroup.Items.Insert(i, items[i]);
                        }
                        else if(currentRecentGroup.Items[i].UniqueIdentifier.Equals(items[i].UniqueIdentifier))
                        {
                            currentRecentGroup.Items[i].Categories=items[i].Categories;
                        }
                    }
                    else
                        currentRecentGroup.Items.Add(items[i]);
                }
                // Removes trailing tiles left over when the new list is shorter.
                while (currentRecentGroup.Items.Count > items.Count)
                {
                    currentRecentGroup.Items.RemoveAt(currentRecentGroup.Items.Count - 1);
                }
            }
            finally
            {
                isReloadingRecent = false;
            }
        }

        private async Task ReloadSouresInt()
        {
            StoresManager storesManager = new StoresManager();
            // Both lists are prepared before GetSources reads the active list, so a first start
            // still shows stores.
            await storesManager.CreatePredefinedListIfNeeded();
            await storesManager.CreateDefaultActiveList();
            var sourcesGroup = CurrentSourcesGroup;
            // Cleared before the awaited fetch, so the group is briefly empty while stores load.
            sourcesGroup.Items.Clear();
            var sources = await GetSources(sourcesGroup);
            foreach (var item in sources)
            {
                sourcesGroup.Items.Add(item);
            }
        }

        public static async Task ReloadStores()
        {
            // The home page sources group is rebuilt first, then the separate stores data source.
            await _bookShelfDataSource.ReloadSouresInt();
            await StoresDataSource.ReloadStoresAsync();
        }
        public static async Task ReloadOffersS(){
            await _bookShelfDataSource.ReloadOffers();
        } 
        
        public static async Task RelodRecentItems(){
            await _bookShelfDataSource.RelodRecentItemsAsync();
        }
        
        private async Task<List<BookCover>> GetSources(FrontPageGroup group)
        {
            
            var activeStore=await new ActiveStoreManager().GetList();
            // Most recently opened stores come first; the title still counts every active store.
            var sources = activeStore.OrderByDescending(item => item.LastOpened);
            group.Title =AppResourceManager.Current.GetString("BookShelfDataSource_Catalogs_Title")+activeStore.Count.ToString()+")";
            var result = new List<BookCover>();
            
            int cnt = 0;
            foreach (var item in sources)
            {
                // Stops after four stores, whatever the list size.
                if (cnt >= 4) break;
                result.Add(new BookCover()
                {
                    UniqueIdentifier = item.Id.ToString(),
                    CustomTemplate=Application.Current.Resources["BStoreFrontItemTemplate"] as DataTemplate,
                    Title = item.Name,
                    Description = item.Description,
                    CustomActionId = "store_" + item.Id.ToString(),
                    ImagePath = item.IconPath,
                    ColSpan = 6,
                });
                cnt++;
            }
            return result;
        }
        
        private async Task<List<BookCover>> GetRecentItems(FrontPageGroup group)
        {
            var result = new List<BookCover>();
            var localBooks = await new BookInfoManager().GetList();
            group.Title = AppResourceManager.Current.GetString("BookShelfDataSource_BookShelf_Title") + localBooks.Count + ")";
            // Books not marked new come first, each part ordered by LastOpened, newest first.
            var recentBooks = from s in localBooks where !s.IsNew orderby s.LastOpened descending select s;
            var newBooks = from s in localBooks where s.IsNew orderby s.LastOpened descending select s;
            
            var booksToAdd = new List<BookInfo>(recentBooks);
            booksToAdd.AddRange(newBooks);
            
            int cnt = 0;
            
            foreach (var item in booksToAdd)
            {
                // The check runs before cnt grows, so up to five books are shown (cnt 0 to 4).
                if (cnt > 4)
                    break;
                var newItem = item.ToBookCover();
               
                newItem.Group = group;
                // Only the first book is the header tile.
                newItem.IsHeader = (cnt > 0 ? false : true);
                if (newItem.ImagePath.StartsWith("ms-appx:///"))
                {
                    if (!newItem.IsHeader)
                      newItem.CustomTemplate = Application.Current.Resources["BBooksTemplateNoImage"] as DataTemplate;    
                    else
                        newItem.CustomTemplate = Application.Current.Resources["BHeaderBookTemplateNoImage"] as DataTemplate;  
                    newItem.Title = (!string.IsNullOrEmpty(newItem.Title)) ? newItem.Title.ToUpper() : newItem.Title;
                    newItem.Author = (!string.IsNullOrEmpty(newItem.Author)) ? newItem.Author.ToUpper() : newItem.Author;
                }
                
                // The header tile spans 4 by 4 cells, the others 2 by 2.
                newItem.ColSpan = cnt > 0 ? 2 : 4;
                newItem.RowSpan = cnt > 0 ? 2 : 4;
               
                result.Add(newItem);
                cnt++;
            }
            
            // The add button is appended after the books in every case, so an empty shelf still
            // shows one tile.
            result.Add(new BookCover()
                {
                    UniqueIdentifier = "AddButton",
                    CustomTemplate = Application.Current.Resources["AdditionalActionTemplate"] as DataTemplate,
                    CustomActionId = "AddBook",
                    Title = AppResourceManager.Current.GetString("BookShelfDataSource_AddBook_Title"),
                    RowSpan = 4,
                    ColSpan = 2,
                    VerticalAlignment=VerticalAlignment.Top,
                    HorizontalAlignment=HorizontalAlignment.Left,
                });
            // Counts the add button too: seven books give five book tiles plus the button, so
            // VisibleItemsCount is 6.
            cnt++;
            // The count is set on the UI thread through the window dispatcher, and any exception
            // from setting it is swallowed.
            await Window.Current.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        try
                        {
                            group.VisibleItemsCount = cnt;
                        }
                        catch { }
                    }); 
           return result;
        }

        private async Task ReloadOffers()
        {
        }
        private async Task<List<BookCover>> GetOffers()
        {
            var result = new List<BookCover>();
            InAppItem[] items=await InAppManager.Current.GetItemsWithCurrentState();
            // The product "DiamondPack" is left out; every other item becomes a 6-column tile,
            // with its tile color passed in the Author field.
            result=items.Where(offer=> offer.ProductId!="DiamondPack").Select(
                item=>new BookCover()
                {
                    ColSpan=6,
                    UniqueIdentifier=item.ProductId,
                    CustomTemplate=Application.Current.Resources["BInAppItemTemplate"] as DataTemplate,
                    Title=item.Name,
                    Description=item.Description,
                    ImagePath=item.ImageUri.OriginalString,
                    CustomActionId = item.ProductId,
                    Author = item.TileColor
                }).ToList();
            return result;
        }
    }
    
    
}
