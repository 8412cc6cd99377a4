/*
 * Presents items from a store processor as a bindable list that grows at either end as the UI
 * reads it. Setting Processor subscribes the handlers below to its events. InitializeData and the
 * request methods clear the list and ask the processor for content, and the replies come back
 * through those handlers, which merge them with local items when the processor is a
 * NornelinProcessor and add them, raising CollectionChanged. Reading the first or last element
 * through the indexer sends a scroll request, guarded by busy flags that the matching reply
 * handler clears. After a folder or next portion arrives with a Category first item, icons are
 * cached one item after another down the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.UI.Xaml.Data;
using Windows.UI.Popups;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Core;
using Windows.ApplicationModel.Core;
using Windows.UI.Xaml;
using System.Xml.Serialization;
using Reader.Shared.Objects;
using Client.ELNONIX.Objects;
using System.Threading.Tasks;
using Reader.Functional.Processors;

namespace Nornelin.DataModel.Virtualization
{
    /// <summary>
    /// XmlSerializer writes this type under the root element StoreItems and accepts OPDSStoreItem
    /// as a derived item type.
    /// </summary>
    [XmlRoot("StoreItems")]
    [XmlInclude(typeof(OPDSStoreItem))]
    public class VirtualizedList : IList, INotifyCollectionChanged
    {
        /// <summary>
        /// Raised after a folder reply has been added, and after an error dialog is dismissed.
        /// </summary>
        public event EventHandler ListReloaded;
        /// <summary>
        /// Raised by the indexer when it starts a scroll request; ListLoadingFinished is raised as
        /// either portion handler begins.
        /// </summary>
        public event EventHandler ListLoading;
        public event EventHandler ListLoadingFinished;

        /// <summary>
        /// Every change goes through Add, Insert or Clear so that each one raises
        /// CollectionChanged.
        /// </summary>
        List<IStoreItem> listItems = new List<IStoreItem>();
        IStoreProcessor processor;
        /// <summary>
        /// Set by the indexer when it sends a scroll-down request and cleared by the next-portion
        /// handler, so repeated reads of the last item send one request; isBusyBk plays the same
        /// role for scroll-up.
        /// </summary>
        bool isBusyFwd;
        bool isBusyBk;
        /// <summary>
        /// HasMoreItems returns true once while this is set, then clears it.
        /// </summary>
        bool listStart;

        #region events

        void OnListReloaded()
        {
            if (ListReloaded != null)
            {
                ListReloaded(this, EventArgs.Empty);
            }
        }

        void OnListLoading()
        {
            if (ListLoading != null)
            {
                ListLoading(this, EventArgs.Empty);
            }
        }

        void OnListLoadingFinished()
        {
            if (ListLoadingFinished != null)
            {
                ListLoadingFinished(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public IStoreProcessor Processor
        {
            get { return processor; }
            // Assigning subscribes this list to the processor's events, so Processor must be set
            // before InitializeData or any request method, which all call it directly.
            set { processor = value; this.BindEvents(); }
        }

        void BindEvents()
        {
            processor.GetFolderResponseReceived += this.GetFolderResponseReceivedHandler;
            processor.ItemImageCached += this.ItemImageCachedHandler;
            processor.GetNextPortionOfItemsResponseReceived += this.GetNextPortionOfItemsResponseReceivedHandler;
            processor.GetPreviousPortionOfItemsResponseReceived += this.GetPreviousPortionOfItemsResponseReceivedHandler;
            processor.StoreErrorReceived += this.ErrorReceivedHandler;
        }

        #endregion

        #region public methods

        public void InitializeData()
        {
            InitializeData(null);
        }

        /// <summary>
        /// Clearing first sends a Reset before the new items arrive; a null folder asks for the
        /// root folder instead.
        /// </summary>
        public void InitializeData(IStoreItem folder)
        {
            this.Clear();

            if (folder == null)
            {
                processor.SendRootFolderRequest();
            }
            else
            {
                processor.SendFolderRequest(folder);
            }
        }

        /// <summary>
        /// Marshals onto the UI thread because the error can be raised from a thread-pool request;
        /// shows the exception's message when message is null or empty, then raises ListReloaded
        /// once the dialog closes.
        /// </summary>
        async void ErrorReceivedHandler(string message, Exception ex)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                await new MessageDialog("Error: " + (string.IsNullOrEmpty(message) ? ex.Message : message), "Nornelin").ShowAsync();
                OnListReloaded();
            });
        }

        /// <summary>
        /// Items are inserted at position 0 from last to first, so the portion keeps its order
        /// ahead of existing items: [a,b,c] goes in as c, then b, then a. isBusyBk is cleared after
        /// the try block, so even a failed merge permits the next scroll-up.
        /// </summary>
        async void GetPreviousPortionOfItemsResponseReceivedHandler(IStoreItem[] items)
        {
            try
            {
                OnListLoadingFinished();
                items = await MergeNornelinItemsWithLocal(items);
                for (int i = items.Length - 1; i > -1; i--)
                {
                    this.Insert(0, items[i]);
                }
            }
            catch (Exception exception)
            {
            }
            isBusyBk = false;
        }

        async Task<IStoreItem[]> MergeNornelinItemsWithLocal(IStoreItem[] items)
        {
            // Only NornelinProcessor results are merged with local items; results from other
            // processors are returned unchanged.
            if (processor is NornelinProcessor)
            {
                items = await new Nornelin.Stores.Cloud.NornelinAssistant().MergeWithLocalItem(items);
            }
            return items;
        }

        /// <summary>
        /// Appends the portion in order, then restarts icon caching from the first item when it is
        /// a Category; isBusyFwd is cleared after the try block even if the merge fails.
        /// </summary>
        async void GetNextPortionOfItemsResponseReceivedHandler(IStoreItem[] items)
        {
            try
            {
                OnListLoadingFinished();
                items = await MergeNornelinItemsWithLocal(items);
                foreach (IStoreItem item in items)
                {
                    this.Add(item);
                }
                if (listItems.Count > 0 && listItems[0].ItemType == StoreItemType.Category)
                {
                    BeginUpdatingImages(listItems[0]);
                }
            }
            catch (Exception exception)
            {
            }
            isBusyFwd = false;
        }

        /// <summary>
        /// Processor must be an OPDSProcessor here. With no current feed yet it reports true so the
        /// first load happens; otherwise it defers to CanScrollDown.
        /// </summary>
        public bool HasMoreItems
        {
            get
            {
                if ((processor as OPDSProcessor).CurrentFeed == null)
                    return true;
                if (listStart)
                {
                    listStart = false;
                    return true;
                }
                return processor.CanScrollDown;
            }
        }

        /// <summary>
        /// Guards LoadMoreItemsAsync so only one load runs at a time.
        /// </summary>
        private bool _busy = false;

        /// <summary>
        /// A second call while a load is pending throws instead of queuing; AsyncInfo.Run wraps the
        /// task as a Windows Runtime async operation.
        /// </summary>
        public IAsyncOperation<LoadMoreItemsResult> LoadMoreItemsAsync(uint count)
        {
            if (_busy)
            {
                throw new InvalidOperationException("Only one operation in flight at a time");
            }
            _busy = true;

            return AsyncInfo.Run(c => LoadMoreItemsAsync(c, count));
        }

        /// <summary>
        /// With no feed yet it requests the root folder, otherwise the next page, and hands the
        /// items to the next-portion handler. Count is the list's total size at return, not the
        /// size of the portion. The finally block releases _busy even when a request throws.
        /// </summary>
        private async Task<LoadMoreItemsResult> LoadMoreItemsAsync(System.Threading.CancellationToken c, uint count)
        {
            try
            {
                if ((processor as OPDSProcessor).CurrentFeed == null)
                {
                    GetNextPortionOfItemsResponseReceivedHandler(
                        await (processor as OPDSProcessor).SendFolderRequestAsync(null, false));
                }
                else
                {
                    GetNextPortionOfItemsResponseReceivedHandler(await processor.SendScrollDownRequestAsync());
                }
                return (new LoadMoreItemsResult { Count = (uint)listItems.Count });
            }
            finally
            {
                _busy = false;
            }
        }

        /// <summary>
        /// The last-index test runs before the index-0 test, so in a one-item list reading index 0
        /// sends only a scroll-down request.
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (index == (listItems.Count - 1))
                {
                    // last item
                    if (processor.CanScrollDown && !isBusyFwd)
                    {
                        isBusyFwd = true;
                        OnListLoading();
                        processor.SendScrollDownRequest();
                    }
                    return listItems[index];
                }
                else if (index == 0)
                {
                    // first item
                    if (processor.CanScrollUp && !isBusyBk)
                    {
                        isBusyBk = true;
                        OnListLoading();
                        processor.SendScrollUpRequest();  
                    }
                    return listItems[index];
                }
                else
                {
                    return listItems[index];
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// The value is cast with as, so a non-IStoreItem is stored as null; the returned index is
        /// the new last position.
        /// </summary>
        public int Add(object oItem)
        {
            var item = oItem as IStoreItem;
            listItems.Add(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, listItems.Count - 1));
            return listItems.Count - 1;
        }

        /// <summary>
        /// The item is always placed at position 0 of listItems; the only caller here passes index
        /// 0.
        /// </summary>
        public void Insert(int index, object oItem)
        {
            var item = oItem as IStoreItem;
            listItems.Insert(0, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public int Count
        {
            get { return listItems.Count; }
        }

        public int IndexOf(object value)
        {
            return listItems.IndexOf(value as IStoreItem);
        }

        /// <summary>
        /// Reset tells bindings to discard everything and read the list again.
        /// </summary>
        public void Clear()
        {
            listItems.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion

        
        #region call store processors methods

        /// <summary>
        /// The search runs on the thread pool, so its reply can arrive off the UI thread; the
        /// folder handler re-dispatches itself for that reason.
        /// </summary>
        public void SendSearchRequest(String criteria)
        {
            Clear();
            Task.Run(() =>
            {
                processor.PerformSearch(criteria);
            });

        }

        public void SendFolderRequest(IStoreItem item)
        {
            Clear();

            processor.SendFolderRequest(item);
        }

        public void SendRefreshRequest()
        {
            Clear();

            // Runs on the thread pool like the search request, with the same off-thread reply.
            Task.Run(() =>
            {
                processor.SendRefreshRequest();
            });
        }

        public void GoBack()
        {
            Clear();
            processor.GoBack();
        }
        #endregion

        #region process store processors responses

        /// <summary>
        /// When called off the UI thread it posts itself to the dispatcher and returns; the posted
        /// call passes the HasThreadAccess check and does the work.
        /// </summary>
        async void GetFolderResponseReceivedHandler(IStoreItem[] items)
        {
            var dispatcher = CoreApplication.MainView.CoreWindow.Dispatcher;
            if (!dispatcher.HasThreadAccess)
            {
                await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => GetFolderResponseReceivedHandler(items));
                return;
            }
            try
            {
                items = await MergeNornelinItemsWithLocal(items);

                foreach (var item in items)
                {
                    this.Add(item);
                }
                this.OnListReloaded();
                // Icon caching starts only when the first item is a Category, and then walks
                // forward from it.
                if (listItems.Count > 0 && listItems[0].ItemType == StoreItemType.Category)
                {
                    BeginUpdatingImages(listItems[0]);
                }
            }
            catch (Exception exception)
            {
                new MessageDialog("Folder error").ShowAsync();
            }
        }

        void BeginUpdatingImages(IStoreItem item)
        {
            processor.BegingGettingCachedItemImage(item);
        }

        /// <summary>
        /// Each cached icon starts caching for the next item, forming a chain: in a three-item
        /// list, item 0 leads to item 1, then item 2, where index equals Count - 1 and the chain
        /// stops. An item no longer in the list gives index -1, which also stops it.
        /// </summary>
        void ItemImageCachedHandler(IStoreItem item, String localFilePath)
        {
            item.IconPath = localFilePath;
            item.IsCachingCompleted = true;
            var index = listItems.IndexOf(item);
            if (index > -1 && index < listItems.Count - 1)
            {
                BeginUpdatingImages(listItems[index + 1]);
            }

        }

        #endregion


        #region collection change event

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        public bool Contains(object value)
        {
            throw new NotImplementedException();
        }

        public bool IsFixedSize
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsReadOnly
        {
            get { throw new NotImplementedException(); }
        }

        public void Remove(object value)
        {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }

        public bool IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        public object SyncRoot
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Enumerating reads the backing list directly, so it never triggers the indexer's scroll
        /// requests.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return listItems.GetEnumerator();
        }

        #endregion
    }
}
