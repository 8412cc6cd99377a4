/*
 * Describes one purchasable product: its display text, price string, images, search keywords,
 * catalog group and current purchase state.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.InAppPurchases
{
    public class InAppItem
    {
        public enum State
        {
            /// <summary>
            /// Numbering starts at 1, so default(State) is 0 and names no member; the constructor
            /// sets Unknown so a new item never holds that unnamed value.
            /// </summary>
            Unknown = 1,
            Purchased = 2,
            NotPurchased = 3,
            Pending = 4,
            Fail = 5
        }

        public InAppItem()
        {
            PurchaseState = State.Unknown;
        }

        public string Description { get; set; }
        public string FormattedPrice { get; set; }
        public Uri ImageUri { get; set; }
        public IEnumerable<string> Keywords { get; set; }
        public string Name { get; set; }
        public string ProductId { get; set; }
        public string FortumoServiceId { get; set; }
        public string FortumoSecretId { get; set; }
        public State PurchaseState { get; set; }
        public string PreviewImagePath { get; set; }
        public string TileColor { get; set; }
        public InAppManager.ItemGroup Group { get; set; }
    }
}
