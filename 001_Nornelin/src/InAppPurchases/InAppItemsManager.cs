/*
 * Holds the app's fixed catalog of purchasable items as one shared instance and lets callers look
 * an entry up by product id. The instance is created when the class is first used, and its
 * constructor fills the catalog at once. Localized names and descriptions are therefore read from
 * the resource manager in whatever culture it serves at that moment. Every entry starts in the
 * Unknown purchase state through the item constructor. Items and GetItemById hand out the same
 * objects, so any change to an entry's state is seen by every later reader.
 */
using System;
using System.Linq;
using Nornelin.Localization;

namespace Nornelin.InAppPurchases
{
    public class InAppItemsManager
    {
        /// <summary>
        /// Created eagerly by the static initializer, which runs once, so the catalog exists before
        /// any caller reads Current.
        /// </summary>
        private readonly static InAppItemsManager _current = new InAppItemsManager();
        /// <summary>
        /// Replaced as a whole by InitializeItems, and not null once the constructor has run.
        /// </summary>
        private InAppItem[] _items;

        private InAppItemsManager()
        {
            // Has to run here because GetItemById enumerates Items directly and needs a filled
            // array.
            InitializeItems();
        }

        public static InAppItemsManager Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Returns the live array, not a copy, so writes to its slots or to the items inside change
        /// the shared catalog.
        /// </summary>
        public InAppItem[] Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Public and repeatable. Each call builds new InAppItem objects, so purchase states set on
        /// earlier entries are lost, and references held to the old entries no longer match what
        /// Items returns.
        /// </summary>
        public void InitializeItems()
        {
            // Eleven entries. Six are tagged GoldPackItem: the Highlights, Notes, CustomsCats,
            // PreloadedPageBackgrounds, CustomPageBackgrounds and TextToSpeech entries. The
            // GoldenPack, DiamondPack, DiamondPackFullPrice, OneMoSub and SixMoSub entries use
            // None. Prices are fixed display strings set here, not values read from a store.
            // Entries that set no Keywords or PreviewImagePath leave those properties null. Image
            // paths use RelativeOrAbsolute, so paths without a scheme are accepted.
            _items = new InAppItem[]{
            
			new InAppItem {
                // Names and descriptions are looked up by resource key, so they follow the
                // resource manager's culture when the catalog is built; several later entries use
                // literal strings instead and do not change with culture.
                Name =  AppResourceManager.Current.GetString("InAppItemsManager_Highlights"),
                ProductId = "Highlights",
                Keywords = new[] { "text", "highlight", "note" },
                Description = AppResourceManager.Current.GetString("InAppItemsManager_Highlights_Description"),
                FormattedPrice = "$0.99",
				PreviewImagePath = "/Images/InApps/InApp_Highlight_Sample.png",
				ImageUri = new Uri("/Images/Highlighted_W.png", UriKind.RelativeOrAbsolute),
                FortumoSecretId = "FORTUMO_SECRET_ID_HIGHLIGHTS",
                FortumoServiceId = "FORTUMO_SERVICE_ID_HIGHLIGHTS",
                TileColor = "#ae193f",
                Group = InAppManager.ItemGroup.GoldPackItem
			}, 
			new InAppItem{
                Name =  AppResourceManager.Current.GetString("InAppItemsManager_Notes"),
                ProductId = "Notes",
                Keywords = new[]{ "text", "highlight", "note" },
                Description =AppResourceManager.Current.GetString("InAppItemsManager_Notes_Description"),
                FormattedPrice = "$0.99",
				PreviewImagePath = "/Images/InApps/InApp_Notes_Sample.png",
				ImageUri = new Uri("/Images/Note-03.png", UriKind.RelativeOrAbsolute),
                FortumoSecretId = "FORTUMO_SECRET_ID_NOTES",
                FortumoServiceId = "FORTUMO_SERVICE_ID_NOTES",
                TileColor = "#009e00",
                Group = InAppManager.ItemGroup.GoldPackItem
			},
			new InAppItem{
                Name = AppResourceManager.Current.GetString("InAppItemsManager_Categories"),
                ProductId = "CustomsCats",
                Keywords = new[] { "category","book", "tag" },
                Description = AppResourceManager.Current.GetString("InAppItemsManager_Categories_Description"),
				PreviewImagePath = "/Images/InApps/InApp_Categories_Sample.png",
                FormattedPrice = "$0.99",
				ImageUri = new Uri("/Images/Category_in.png", UriKind.RelativeOrAbsolute),
                FortumoSecretId = "FORTUMO_SECRET_ID_CATEGORIES",
                FortumoServiceId = "FORTUMO_SERVICE_ID_CATEGORIES",
                TileColor = "#2d89ef",
                Group = InAppManager.ItemGroup.GoldPackItem
			},
			new InAppItem{ 
                Name =  AppResourceManager.Current.GetString("InAppItemsManager_PreloadedBackgrounds"),
                ProductId = "PreloadedPageBackgrounds",
                Keywords = new[] { "image", "background" },
                Description =AppResourceManager.Current.GetString("InAppItemsManager_PreloadedBackgrounds_Description"),
	            PreviewImagePath = "/Images/InApps/InApp_Textures_Sample.png",
                FormattedPrice = "$0.99",
				ImageUri = new Uri("/Images/Paint-bucket.png", UriKind.RelativeOrAbsolute),
                FortumoSecretId = "FORTUMO_SECRET_ID_PRELOADED_BACKGROUNDS",
                FortumoServiceId = "FORTUMO_SERVICE_ID_PRELOADED_BACKGROUNDS",
                TileColor = "#da542c",
                Group = InAppManager.ItemGroup.GoldPackItem
			},
			new InAppItem{
                Name = AppResourceManager.Current.GetString("InAppItemsManager_CustomBackgrounds"),
                ProductId = "CustomPageBackgrounds",
                Keywords = new[]{ "image", "background" },
                Description = AppResourceManager.Current.GetString("InAppItemsManager_CustomBackgrounds_Description"),
                PreviewImagePath = "/Images/InApps/InApp_CustomTextures_Sample.png",
                FormattedPrice = "$0.99",
				ImageUri = new Uri("/Images/Images.png", UriKind.RelativeOrAbsolute),
                FortumoSecretId = "FORTUMO_SECRET_ID_CUSTOM_BACKGROUNDS",
                FortumoServiceId = "FORTUMO_SERVICE_ID_CUSTOM_BACKGROUNDS",
                TileColor = "#623dbd",
                Group = InAppManager.ItemGroup.GoldPackItem
			},
            new InAppItem{
                Name = AppResourceManager.Current.GetString("InAppItemsManager_PremiumPack"),
                ProductId = "GoldenPack",
                Description = AppResourceManager.Current.GetString("InAppItemsManager_PremiumPack_Description"),
                FormattedPrice = "$2.99",
				ImageUri = new Uri("/Images/Medal.png", UriKind.RelativeOrAbsolute),
                FortumoSecretId = "FORTUMO_SECRET_ID_GOLDEN_PACK",
                FortumoServiceId = "FORTUMO_SERVICE_ID_GOLDEN_PACK",
                TileColor = "#eda70b",
                 Group = InAppManager.ItemGroup.None
            },
            new InAppItem{
                Name = "Diamond pack",
                ProductId = "DiamondPack",
                Description = "",
                FormattedPrice = "$4.99",
				ImageUri = new Uri("/Images/Medal.png", UriKind.RelativeOrAbsolute),
                FortumoSecretId = "",
                FortumoServiceId = "",
                TileColor = "#eda70b",
                 Group = InAppManager.ItemGroup.None
            },
            new InAppItem{
                Name = "Diamond pack full price",
                ProductId = "DiamondPackFullPrice",
                Description = "",
				ImageUri = new Uri("/Images/Medal.png", UriKind.RelativeOrAbsolute),
                FormattedPrice = "$9.99",
                FortumoSecretId = "FORTUMO_SECRET_ID_DIAMOND_PACK_FULL_PRICE",
                FortumoServiceId = "FORTUMO_SERVICE_ID_DIAMOND_PACK_FULL_PRICE",
                TileColor = "#eda70b",
                 Group = InAppManager.ItemGroup.None
            },
            new InAppItem{
                Name = "One month subscription",
                ProductId = "OneMoSub",
                Description = "One month subscription",
                FormattedPrice = "$2.99",
                TileColor = "#eda70b",
                ImageUri = new Uri("/Images/Medal.png", UriKind.RelativeOrAbsolute),
                Group = InAppManager.ItemGroup.None
            },
            new InAppItem{
                Name = "Six months subscription",
                ProductId = "SixMoSub",
                Description = "Six months subscription",
                FormattedPrice = "$4.99",
                TileColor = "#eda70b",
                ImageUri = new Uri("/Images/Medal.png", UriKind.RelativeOrAbsolute),
                Group = InAppManager.ItemGroup.None
            },
            new InAppItem{ 
                Name =  AppResourceManager.Current.GetString("InAppItemsManager_TTS"),
                ProductId = "TextToSpeech",
                Keywords = new[] { "text-to-speech" },
                Description =AppResourceManager.Current.GetString("InAppItemsManager_TTS_Description"),
                FormattedPrice = "$1.99",
	            PreviewImagePath = "/Images/InApps/InApp_TTS_Sample.jpg",
                TileColor = "#eda70b",
                ImageUri = new Uri("/Images/Medal.png", UriKind.RelativeOrAbsolute),
                Group = InAppManager.ItemGroup.GoldPackItem
			}	
			};
        }

        /// <summary>
        /// Returns the first catalog entry whose ProductId equals the argument, or null when none
        /// does.
        /// </summary>
        public InAppItem GetItemById(string productId)
        {
            // String == compares ordinally and case-sensitively: "Notes" finds the second entry,
            // while "notes" matches nothing. The whole array is scanned and every match is
            // collected before one is chosen.
            var items = Items.Where(item => item.ProductId == productId).ToList();
            // A null or unknown id ends here, since every entry sets a non-null ProductId.
            if (!items.Any())
                return null;
            // Ids are distinct in the current catalog, so there is at most one match; if an id
            // appeared twice, the entry earlier in the array would be returned.
            return items.First();
        }
    }
}
