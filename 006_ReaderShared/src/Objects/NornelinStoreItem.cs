/*
 * Describes one store entry as a mutable data object behind IStoreItem, mostly plain
 * auto-properties that XmlSerializer can write and read back. A few members compute their values
 * instead: IconPath falls back to a packaged default cover, IconSource wraps that path in an image
 * and is left out of serialization, and PaymentInBrowser and CostDisplay return fixed values.
 */
using System;
using System.Xml.Serialization;
using Windows.UI.Xaml.Media.Imaging;

namespace Reader.Shared.Objects
{
    public class NornelinStoreItem : IStoreItem
    {
        string iconPath;
        private string BaseUri { get { return "ms-appx://"; } }
        public StoreItemType ItemType
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string IconPath 
        { 
            get 
            {
                if (!String.IsNullOrEmpty(iconPath))
                { 
                    return iconPath;
                }
                else
                { 
                    return BaseUri + "/Images/book.cover.png";
                }
            }
            set
            {
                iconPath = value; 
            }
        }
        /// <summary>
        /// A new BitmapImage is created on every read; RelativeOrAbsolute lets both the ms-appx
        /// fallback and relative stored paths parse.
        /// </summary>
        [XmlIgnore]
        public BitmapImage IconSource
        {
            get 
            {
                return new BitmapImage(new Uri(IconPath, UriKind.RelativeOrAbsolute));
            }
        }
        public bool IsCachingCompleted 
        { 
            get; 
            set; 
        }
        public string Author
        {
            get;
            set;
        }
        public string BookUrl 
        { 
            get; 
            set; 
        }
        public string Description 
        { 
            get; 
            set; 
        }
        public string UID 
        { 
            get; 
            set; 
        }
        public bool BookNeedsUpdateForDetails 
        { 
            get; 
            set; 
        }
        public string Cost 
        { 
            get; 
            set; 
        }
        private string currencySign = "";
        public string CurrencySign
        {
            get { return currencySign; }
            set { currencySign = value; }
        }
        public bool PaymentInBrowser 
        { 
            get { 
                return false;
            }
        }
        public StoreContentType ContentType 
        { 
            get; 
            set; 
        }
        public Guid? Version 
        { 
            get; 
            set; 
        }
        /// <summary>
        /// Returns an empty string whatever Cost and CurrencySign hold.
        /// </summary>
        public string CostDisplay
        {
            get { 
                return "";
            }
        }
        public bool SynchronizationEnabled
        {
            get;
            set;
        }
        public object CustomData 
        { 
            get; 
            set; 
        }
    }
}
