/*
 * Describes one store catalog entry, either a book or a category, with its display text, icon,
 * price and content format. IconSource, CostDisplay and PaymentInBrowser are read-only values that
 * implementations derive.
 */
using System;
using Windows.UI.Xaml.Media.Imaging;

namespace Reader.Shared.Objects
{
    public interface IStoreItem
    {
        StoreItemType ItemType { get; set; }
        string Name { get; set; }
        string IconPath { get; set; }
        BitmapImage IconSource { get; }
        bool IsCachingCompleted { get; set; }
        string Author { get; set; }
        string BookUrl { get; set; }
        string Description { get; set; }
        string UID { get; set; }
        bool BookNeedsUpdateForDetails { get; set; }
        string Cost { get; set; }
        string CostDisplay { get; }
        string CurrencySign { get; set; }
        bool PaymentInBrowser { get; }
        StoreContentType ContentType { get; set; }
        Guid? Version { get; set; }
    }
}
