/*
 * Builds and maintains the lists of book catalogs. CreatePredefinedListIfNeeded seeds four store
 * templates when the predefined list is empty and clears the IsStoresListBuilt setting.
 * CreateDefaultActiveList then fills an empty active list once: a new Nornelin account plus the
 * templates chosen for the current culture. It then sets the setting so later runs skip it.
 * Templates, culture choices and duplicate checks all match stores by display name, so the
 * StoreNames values tie them together. If the active list is built before seeding, it gets only
 * the Nornelin account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Client.ELNONIX.DAO;
using System.Threading.Tasks;
using Reader.Functional.Processors;
using Nornelin.Localization;
using System.Globalization;

namespace Nornelin.Stores
{
    public class StoresManager
    {
        #region Fields

        /// <summary>
        /// Display names keyed by the int value of StoreNaming; filled by StoreNames on first read.
        /// </summary>
        Dictionary<int, string> storeNames;
        /// <summary>
        /// Query-string fragments keyed by the int value of StoreNaming; filled by ReferalLinks on
        /// first read.
        /// </summary>
        Dictionary<int, string> referalLinks;
        string[] ALPINA_SUCCESS_LINKS = new string[]{"https://wpay.uniteller.ru/pay/check/",
        "http://ar4ios.alpinabook.ru/AlpinaReader/uniteller/complited.php"};

        #endregion

        #region Properties

        /// <summary>
        /// Built on first read and reused afterwards; every StoreNaming member has an entry, so
        /// lookups by enum value do not throw.
        /// </summary>
        private Dictionary<int, string> StoreNames 
        {
            get 
            {
                if(storeNames == null)
                {
                    storeNames = new Dictionary<int, string>();
                    storeNames.Add((int)StoreNaming.AllRomance, "All Romance");
                    storeNames.Add((int)StoreNaming.Alpina, "Альпина Паблишер");
                    storeNames.Add((int)StoreNaming.BooksOnBoard, "BooksOnBoard");
                    storeNames.Add((int)StoreNaming.FeedBooks, "FeedBooks");
                    storeNames.Add((int)StoreNaming.FeedbooksFr, "FeedBooks en Français");
                    storeNames.Add((int)StoreNaming.Gutenberg, "Project Gutenberg");
                    storeNames.Add((int)StoreNaming.SmashWords, "Smashwords");
                    storeNames.Add((int)StoreNaming.Litres, "ЛитРес");
                    storeNames.Add((int)StoreNaming.ManyBooks, "ManyBooks");
                }
                return storeNames;
            }
        }

        /// <summary>
        /// Only AllRomance, SmashWords and Litres have entries; indexing any other store throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<int, string> ReferalLinks
        {
            get
            {
                if (referalLinks == null)
                {
                    referalLinks = new Dictionary<int, string>();
                    referalLinks.Add((int)StoreNaming.AllRomance, "referrer=ALLROMANCE_REFERRER_ID");
                    referalLinks.Add((int)StoreNaming.SmashWords, "ref=nornelin");
                    referalLinks.Add((int)StoreNaming.Litres, "lfrom=LITRES_PARTNER_ID");
                }
                return referalLinks;
            }
        }

        #endregion Properties

        #region Public methods

        public async Task CreatePredefinedListIfNeeded()
        {
            var predefinedStorage = new PredefinedStoreManager();
            var storesList = await predefinedStorage.GetList();
            // Seeding happens only when no predefined store exists, so it runs once unless the
            // list is emptied.
            if (storesList.Count == 0)
            {
                // Clearing the setting lets CreateDefaultActiveList rebuild the active list from
                // the new templates, provided the active list is also empty.
                Nornelin.Settings.ContentSettings.Instance.IsStoresListBuilt = false;
                await predefinedStorage.Add(LitresStore);

                Store feedbooksStore = new Store();
                feedbooksStore.Name = StoreNames[(int)StoreNaming.FeedBooks];
                feedbooksStore.Description = AppResourceManager.Current.GetString("Stores_Manager_Feedbooks");
                // The processor is stored as an assembly-qualified type name string, not as a
                // Type.
                feedbooksStore.ProcessorType = typeof(OPDSProcessor).AssemblyQualifiedName;
                feedbooksStore.IconPath = @"/Images/Stores/feedbooks.png";
                feedbooksStore.BigIconPath = @"/Assets/feedbooks_cover.png";
                feedbooksStore.AllowsEditing = false;
                feedbooksStore.CantSignIn = true;
                feedbooksStore.ServiceURL = "http://www.feedbooks.com/site/free_books.atom";
                feedbooksStore.UrlParameters = new string[] { "protection=false" };
                feedbooksStore.SearchUrlParameters = new string[] { "protection=drmfree" };
                feedbooksStore.PurchasesInExtBrowser = true;
                // Unlike Description, which is resolved through AppResourceManager now, this holds
                // a resource key to be looked up later.
                feedbooksStore.MessageBeforePurchase = "Stores_Manager_Feedbooks_Before_Purchase_Message";
                await predefinedStorage.Add(feedbooksStore);

                Store smashwordsStore = new Store();
                smashwordsStore.Name = StoreNames[(int)StoreNaming.SmashWords];
                smashwordsStore.Description = "The world's largest distributor of indie ebooks";
                smashwordsStore.ProcessorType = typeof(OPDSProcessor).AssemblyQualifiedName;
                smashwordsStore.IconPath = @"/Images/Stores/smashwords.png";
                smashwordsStore.BigIconPath = @"/Images/Stores/smashwords_big.png";
                smashwordsStore.AllowsEditing = false;
                smashwordsStore.ServiceURL = "http://www.smashwords.com/atom";
                smashwordsStore.PurchasesInBrowser = true;
                smashwordsStore.BookShelfInBrowser = true;
                smashwordsStore.BookShelfUrl = "http://www.smashwords.com/library?" + ReferalLinks[(int)StoreNaming.SmashWords];
                smashwordsStore.MessageBeforePurchase = "Stores_Manager_Smashwords_Before_Purchase_Message";
                smashwordsStore.UrlParameters = new string[] { ReferalLinks[(int)StoreNaming.SmashWords] };
                smashwordsStore.SignUpLink = "http://www.smashwords.com/signup" + "?" + ReferalLinks[(int)StoreNaming.SmashWords];
                smashwordsStore.ForgotPasswordLink = "https://www.smashwords.com/passwordretrieval/emailreset";
                smashwordsStore.CantSignIn = true;
                await predefinedStorage.Add(smashwordsStore);

                await predefinedStorage.Add(new Store
                {
                    ServiceURL = "http://manybooks.net/opds/",
                    Name = StoreNames[(int)StoreNaming.ManyBooks],
                    Description = "The best ebooks at the best price: free!",
                    ProcessorType = typeof(OPDSProcessor).AssemblyQualifiedName,
                    IconPath = @"/Images/Stores/manybooks.png",
                    BigIconPath = @"/Images/Stores/manybooks.png",
                    AllowsEditing = false,
                    CantSignIn = true
                });
            }
        }

        /// <summary>
        /// Each read builds a new Store; nothing is cached.
        /// </summary>
        Store LitresStore
        {
            get
            {
                Store litresStore = new Store();
                litresStore.Name = StoreNames[(int)StoreNaming.Litres];
                litresStore.Description = "Мегамаркет электронных книг №1 в России";
                litresStore.ProcessorType = typeof(OPDSProcessor).AssemblyQualifiedName;
                litresStore.IconPath = @"/Images/Stores/litres_big.png";
                litresStore.ServiceURL = "http://opds.litres.ru";
                litresStore.CantSignIn = true;
                litresStore.AllowsEditing = false;
                // Carries the Litres partner fragment as a URL parameter.
                litresStore.UrlParameters = new string[] { ReferalLinks[(int)StoreNaming.Litres] };
                litresStore.PurchasesInBrowser = true;
                return litresStore;
            }
        }

        public async Task CreateDefaultActiveList()
        {
            //elements order specified in GetActiveStoresDependingOnCulture
            var active = new ActiveStoreManager();
            var list = await active.GetList();
            // Both conditions are needed. Once the setting is true, an emptied active list is not
            // refilled. A non-empty list is never overwritten.
            if (!Nornelin.Settings.ContentSettings.Instance.IsStoresListBuilt && list.Count == 0)
            {
                var collection = await new PredefinedStoreManager().GetList();

                var storeCollection = collection;
                await active.AddList(GetActiveStoresDependingOnCulture(storeCollection));
                // Set only after AddList completes, so an exception there leaves the setting false
                // and the build is tried again on the next call.
                Nornelin.Settings.ContentSettings.Instance.IsStoresListBuilt = true;
            }
        }

        /// <summary>
        /// The Nornelin account always comes first, followed by the matching templates in their
        /// stored order, not in the order of the culture name list.
        /// </summary>
        private StoreCollection GetActiveStoresDependingOnCulture(StoreCollection templates)
        {
            var result = new StoreCollection();
            var names = GetCultureBoundStoreNames();

            // Each call creates a new account with a new CustomData GUID.
            result.Add(GetNewNornelinAccount());
            foreach (var item in templates)
            {
                // Exact, case-sensitive name match. For ru-RU the result is Nornelin, then Litres
                // and FeedBooks in template order.
                if (names.Contains(item.Name))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        private string[] GetCultureBoundStoreNames()
        {
            // Only the full culture name is matched. "ru-RU" becomes "ru-ru", while a neutral name
            // such as "ru" falls to the default case.
            string cultureName = CultureInfo.CurrentCulture.Name.ToLower();

            switch (cultureName)
            {
                case "ru-ru":
                    return new string[] { StoreNames[(int)StoreNaming.Litres],
                    StoreNames[(int)StoreNaming.FeedBooks]};
                case "be-by":
                    return new string[] { StoreNames[(int)StoreNaming.Litres],
                    StoreNames[(int)StoreNaming.FeedBooks]};
                case "uk-ua":
                    return new string[] { StoreNames[(int)StoreNaming.Litres],
                    StoreNames[(int)StoreNaming.FeedBooks]};
                case "fr-fr":
                    return new string[] { StoreNames[(int)StoreNaming.FeedBooks]};
                // Used for any culture not listed above; picks FeedBooks, ManyBooks and
                // Smashwords.
                default:
                    return new string[] { StoreNames[(int)StoreNaming.FeedBooks],
                    StoreNames[(int)StoreNaming.ManyBooks], StoreNames[(int)StoreNaming.SmashWords]};
            }
        }

        public async Task<bool> AddPredefinedCatalogInActiveStores(IStore store)
        {
            var manager = new ActiveStoreManager();
            var list = await manager.GetList();
            //cancels adding already stored
            var items = from item in list
                        where item.Name.Equals(store.Name, StringComparison.OrdinalIgnoreCase)
                        select item;
            // Names are compared ignoring case, so "feedbooks" blocks adding "FeedBooks"; the
            // method then returns false without changes.
            if (items.Count() > 0)
            {
                return false;
            }

            // A catalog just added is shown among the ones last opened.
            ((Store)store).LastOpened = DateTime.Now;
            await manager.Add((Store)store);
            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the account store that the active list always starts with. Searching is off,
        /// sign-in is required, and signing up needs an email.
        /// </summary>
        public static Store GetNewNornelinAccount()
        {
            return new Store()
            {
                Name = "Nornelin",
                Description = "Not signed in. With Nornelin you can sync bookmarks across devices and more.",
                ProcessorType = typeof(NornelinProcessor).AssemblyQualifiedName,
                IconPath = @"/Images/Stores/nornelin.png",
                ServiceURL = NornelinProcessor.ServiceUrl,
                AllowsEditing = false,

                ForgotPasswordLink = "http://reader-service.example/wp-login.php?action=lostpassword",
                AllowsSignUp = true,
                SignUpLink = "http://www.reader-service.example/register",
                CantSearch = true,
                MustSignIn = true,
                CustomData = Guid.NewGuid().ToString(),
                EmailIsNeededForSignup = true
            };
        }

        #endregion Methods

        #region Nested Enum

        /// <summary>
        /// Values serve only as int keys for StoreNames and ReferalLinks.
        /// </summary>
        enum StoreNaming
        {
            FeedBooks = 0,
            Alpina = 1,
            SmashWords = 2,
            AllRomance = 3,
            Gutenberg = 4,
            BooksOnBoard = 5,
            Litres = 6,
            FeedbooksFr = 7,
            ManyBooks = 8
        }

        #endregion
    }
}
