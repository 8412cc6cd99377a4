/*
 * A single shared instance tracks the book covers being imported, in an observable list for the
 * UI, plus a map from download guid to book UID. Adding an item raises ItemAdded, and removing the
 * last item raises ListCleared. UID lookups are linear, case-insensitive scans of Items.
 * Duplicates is exposed here but never filled or read in this class.
 */
using Nornelin.DataModel.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Nornelin.BooksManagement
{
    public class ImportingUIDispatcher
    {
        static ImportingUIDispatcher current = new ImportingUIDispatcher();
        private ObservableCollection<BookCover> importingItems = new ObservableCollection<BookCover>();
        private ObservableCollection<BookCover> _duplicates = new ObservableCollection<BookCover>();
        /// <summary>
        /// Keys are download guids and values are UIDs. Dictionary.Add throws if the same guid is
        /// added twice, and keys match with exact case, unlike the UID scan.
        /// </summary>
        private Dictionary<string, string> guids = new Dictionary<string, string>();

        private ImportingUIDispatcher()
        {

        }

        public static ImportingUIDispatcher Current
        {
            get { return current; }
        }

        public ObservableCollection<BookCover> Items
        {
            get { return importingItems; }
        }

        public ObservableCollection<BookCover> Duplicates
        {
            get { return _duplicates; }
        }

        public void AddDownloadGuid(string guid, string uid)
        {
            guids.Add(guid, uid);
        }

        public BookCover GetByDownloadGuid(string guid)
        {
            // The indexer throws KeyNotFoundException for an unknown guid, and a null or empty UID
            // returns null.
            string uid = guids[guid];
            if (!string.IsNullOrEmpty(uid))
            {
                return GetByUID(uid);
            }
            return null;
        }

        public event BookCoverAddedHandler ItemAdded;

        public delegate void BookCoverAddedHandler(BookCover item);

        private void OnItemAdded(BookCover item)
        {
            if (ItemAdded != null)
            {
                ItemAdded(item);
            }
        }

        public void Add(BookCover item)
        {
            importingItems.Add(item);
            OnItemAdded(item);
        }

        public void RemoveByGuid(string guid)
        {
            // The guid entry is removed even when no item matched its UID.
            RemoveItem(guids[guid]);
            guids.Remove(guid);
        }

        public void Remove(string uid)
        {
            RemoveItem(uid);
            // Only the first guid found for this UID is dropped, and any other guids mapped to it
            // stay.
            RemoveDownloadGuid(uid);
        }

        private void RemoveItem(string uid)
        {
            int index = IndexOf(uid);
            if (index != -1)
            {
                importingItems.RemoveAt(index);

                // ListCleared fires only when a removal empties the list, not when removing from a
                // list that is already empty.
                if (importingItems.Count == 0)
                {
                    OnListCleared();
                }
            }
        }

        private void RemoveDownloadGuid(string uid)
        {
            string guid = "";

            IEnumerable<KeyValuePair<string, string>> res = guids.Where((KeyValuePair<string, string> item) =>
            {
                return item.Value.Equals(uid);
            });

            // Value.Equals is ordinal and case-sensitive, unlike IndexOf. So Remove("abc") removes
            // the item with UID "ABC", but a guid mapped to "ABC" stays in the map.
            if (res.Count() > 0)
            {
                guid = res.First().Key;
            }
            else
            {
                return;
            }

            guids.Remove(guid);
        }

        public event EventHandler ListCleared; 

        private void OnListCleared()
        {
            if (ListCleared != null)
            {
                ListCleared(this, EventArgs.Empty);
            }
        }

        public BookCover GetByUID(string uid)
        {
            int index = IndexOf(uid);
            if (index == -1)
            {
                return null;
            }
            return importingItems[index];
        }

        private int IndexOf(string uid)
        {
            for (int i = 0; i < importingItems.Count; i++)
            {
                // The match ignores case, so "Book-1" finds an item whose UID is "BOOK-1"; if
                // several match, the first one wins.
                if (importingItems[i].UniqueIdentifier.Equals(uid, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
