/*
 * Store item for catalog entries that adds display rules on top of plain stored fields. IconPath
 * falls back to a bundled folder or book image when no path is set. IconSource builds a new
 * BitmapImage from that path on every read and is excluded from XML serialization. CurrencySign
 * maps a few currency codes to symbols. CostDisplay joins the sign with Cost for books with a
 * positive price, and otherwise shows a localized word for free; categories get an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using Windows.UI.Xaml.Media.Imaging;

namespace Reader.Shared.Objects
{
    public class OPDSStoreItem : IStoreItem
    {
        string iconPath;
        public StoreItemType ItemType { get; set; }

        public string Name { get; set; }

        public string IconPath
        {
            get
            {
                // Categories get the folder image. Books and None entries get the book cover
                // image.
                if (ItemType == StoreItemType.Category)
                {
                    if (!string.IsNullOrEmpty(iconPath))
                        return iconPath;
                    return "ms-appx:///Images/Stores/store_folder.png";
                }
                else
                {
                    if (!string.IsNullOrEmpty(iconPath))
                        return iconPath;
                    return "ms-appx:///Images/book.cover.png";
                }
            }
            set
            {
                iconPath = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public BitmapImage IconSource
        {
            get
            {
                // RelativeOrAbsolute lets both ms-appx URIs and relative paths parse. A new image
                // object is created on each read.
                return new BitmapImage(new Uri(IconPath, UriKind.RelativeOrAbsolute));
            }
        }
        public bool IsCachingCompleted { get; set; }
        public string Author { get; set; }
        public string BookUrl { get; set; }
        public string Description { get; set; }
        public string UID { get; set; }
        public bool BookNeedsUpdateForDetails { get; set; }
        public string Cost { get; set; }

        /// <summary>
        /// Starts empty so the getter's ToLower has a string to work on before any value is set.
        /// </summary>
        string currencySign = "";
        public string CurrencySign
        {
            get
            {

                // The comparison ignores case: "USD" gives "$", and "EUR" or "euro" gives "€". Any
                // other code, such as "RUB", is returned as stored.
                switch (currencySign.ToLower())
                {
                    case "usd":
                        return "$";
                    case "eur":
                        return "€";
                    case "euro":
                        return "€";
                    default:
                        return currencySign;
                }

            }
            set
            {
                currencySign = value;
            }
        }

        public bool PaymentInBrowser{
            get
            {
                    return false;
            }
        }

        public StoreContentType ContentType { get; set; }

        public Guid? Version { get; set; }

        public string CostDisplay
        {
            get
            {
                if (ItemType == StoreItemType.Book)
                {
                    // Books whose URL contains litres.ru always show the Russian word for "buy",
                    // whatever their cost.
                    if (BookUrl.ToLower().Contains("litres.ru") )
                    {
                        return "купить";
                    }
                    double cost = 0;
                    // Parsing uses en-US rules, so "1,299.50" reads as 1299.5 on any device. The
                    // displayed text is the original Cost string: "4.99" with sign "usd" shows
                    // "$4.99".
                    if (double.TryParse(Cost, System.Globalization.NumberStyles.AllowCurrencySymbol | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingSign | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowParentheses | System.Globalization.NumberStyles.AllowExponent, new CultureInfo("en-us"), out cost))
                    {
                        // A zero, negative or unparsable cost falls through to the free label.
                        if (cost > 0)
                            return CurrencySign + Cost;
                    }

                    // fr-FR, matched ignoring case, gives "gratuit". Any culture name containing
                    // "ru", such as ru-RU, gives "бесплатно". Every other culture gives "free".
                    string cult = System.Globalization.CultureInfo.CurrentCulture.Name;
                    string result = "free";
                    if (cult.Equals("fr-FR",StringComparison.OrdinalIgnoreCase))
                        result = "gratuit";
                    else if (cult.ToLower().Contains("ru"))
                        result = "бесплатно";

                    return result;
                }
                else return "";
            }
        }
    }
}
