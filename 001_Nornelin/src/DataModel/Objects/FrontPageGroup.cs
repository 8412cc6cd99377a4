/*
 * Models one front-page group and keeps TopItems as a live copy of the first twelve entries of
 * Items. The constructor hooks Items.CollectionChanged, and ItemsCollectionChanged turns each add,
 * move, remove, replace or reset into the matching edit on TopItems. It refills from Items so
 * TopItems tracks at most twelve entries. Only that handler edits TopItems here, and edits made to
 * TopItems from outside are not reconciled with Items.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Nornelin.Common;

namespace Nornelin.DataModel.Objects
{
    public class FrontPageGroup : BindableBase
    {
        private string _uniqueId = string.Empty;
        private string _title = string.Empty;
        private string _subtitle = string.Empty;
        private string _description = string.Empty;
        private ObservableCollection<BookCover> _items = new ObservableCollection<BookCover>();
        private ObservableCollection<BookCover> _topItem = new ObservableCollection<BookCover>();
        /// <summary>
        /// Separate from the fixed window of 12 that TopItems uses.
        /// </summary>
        private int _visibleItemsCount;

        /// <summary>
        /// How many of the group's items the start page shows.
        /// </summary>
        public int VisibleItemsCount
        {
            get { return _visibleItemsCount; }
            set { this.SetProperty(ref _visibleItemsCount, value); }
        }

        public FrontPageGroup()
        {
            // Items is get-only, so this one subscription covers the collection for the whole life
            // of the group.
            Items.CollectionChanged += ItemsCollectionChanged;
        }

        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // ObservableCollection reports one item per change, so only the item at
                    // NewStartingIndex is mirrored. For example, with 12 items, adding at index 3
                    // inserts the new item into TopItems at 3 and trims the former twelfth entry
                    // at index 12.
                    if (e.NewStartingIndex < 12)
                    {
                        TopItems.Insert(e.NewStartingIndex, Items[e.NewStartingIndex]);
                        if (TopItems.Count > 12)
                        {
                            TopItems.RemoveAt(12);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    if (e.OldStartingIndex < 12 && e.NewStartingIndex < 12)
                    {
                        TopItems.Move(e.OldStartingIndex, e.NewStartingIndex);
                    }
                    else if (e.OldStartingIndex < 12)
                    {
                        // The item moved out of the window. Every later item then shifted up by
                        // one, so Items[11] is the entry that just entered the top twelve.
                        TopItems.RemoveAt(e.OldStartingIndex);
                        TopItems.Add(Items[11]);
                    }
                    else if (e.NewStartingIndex < 12)
                    {
                        // The item moved into the window, so it is inserted at its new slot and
                        // the entry pushed to index 12 is dropped.
                        TopItems.Insert(e.NewStartingIndex, Items[e.NewStartingIndex]);
                        TopItems.RemoveAt(12);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldStartingIndex < 12)
                    {
                        TopItems.RemoveAt(e.OldStartingIndex);
                        // Refills with Items[11], the entry that moved up into the twelfth slot.
                        // For example, removing index 0 from 15 items appends the former
                        // Items[12]. With fewer than 12 items left, there is nothing to refill.
                        if (Items.Count >= 12)
                        {
                            TopItems.Add(Items[11]);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldStartingIndex < 12)
                    {
                        TopItems[e.OldStartingIndex] = Items[e.OldStartingIndex];
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset, such as after Clear, rebuilds from scratch by copying Items in
                    // order until 12 entries or the end.
                    TopItems.Clear();
                    while (TopItems.Count < Items.Count && TopItems.Count < 12)
                    {
                        TopItems.Add(Items[TopItems.Count]);
                    }
                    break;
            }
        }

        public string UniqueId
        {
            get { return _uniqueId; }
            set { SetProperty(ref _uniqueId, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public ObservableCollection<BookCover> Items
        {
            get { return _items; }
        }

        public ObservableCollection<BookCover> TopItems
        {
            get { return _topItem; }
        }
    }
}
