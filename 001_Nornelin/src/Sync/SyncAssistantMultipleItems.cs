/*
 * Enables synchronization for a set of book covers once the base class's sign-in check passes. On
 * the first app-wide enable it shows a warning, requests background access and turns on the sync
 * settings. It then marks every cover that has a stored record and starts a foreground sync.
 * Finally it unsubscribes the sign-in handler and reloads the library views. Unlike the
 * single-cover assistant, it takes no button callback and raises no per-book event.
 */
using System;
using System.Collections.Generic;
using Client.ELNONIX.Managers;
using Nornelin.AppResuming;
using Nornelin.BackgroundOperations;
using Nornelin.DataModel;
using Nornelin.DataModel.Objects;
using Nornelin.Events;
using Nornelin.Localization;
using Nornelin.Settings;
using Nornelin.Stores;
using Windows.UI.Popups;

namespace Nornelin.Sync
{
    /// <summary>
    /// Represents a behaviour of the sync assistant for mutiple items.
    /// </summary>
    public class SyncAssistantMultipleItems : SyncAssistantBase
    {
        /// <summary>
        /// The collection is kept as given and enumerated on each EnableSync call. If it is null,
        /// EnableSync does nothing at all.
        /// </summary>
        private IEnumerable<BookCover> _covers;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncAssistantMultipleItems"/> class.
        /// </summary>
        /// <param name="covers">The covers.</param>
        public SyncAssistantMultipleItems(IEnumerable<BookCover> covers)
        {
            _covers = covers;
        }
        
        /// <summary>
        /// Attempts to enable the synchronization.
        /// </summary>
        protected override async void EnableSync()
        {
            if (_covers == null)
            {
                return;
            }

            if (!ContentSettings.Instance.IsSyncEnabled)
            {
                var syncDontAskMessage = new MessageDialog(AppResourceManager.Current.GetString("SyncAssistant_SyncOnWarning"));
                await syncDontAskMessage.ShowAsync();

                var asyncOperation = Windows.ApplicationModel.Background.BackgroundExecutionManager.RequestAccessAsync().GetAwaiter();
                asyncOperation.OnCompleted(() =>
                {
                    BackgroundSyncManager.Current.EnableBackgroundSync();
                });

                ContentSettings.Instance.IsSyncEnabled = true;
                ContentSettings.Instance.IsBackgroundSyncEnabled = true;
            }

            var manager = new BookInfoManager();

            // Covers are looked up and updated one at a time. Covers without a record are skipped,
            // and already-enabled covers are not rewritten. For example, three covers with one
            // missing and one already on lead to a single update.
            foreach (var cover in _covers)
            {
                var bookInfo = await manager.GetByUID(cover.UniqueIdentifier);
                if (bookInfo != null)
                {
                    if (!cover.SynchronizationEnabled)
                    {
                        cover.SynchronizationEnabled = true;
                        bookInfo.SynchronizationEnabled = true;
                        await manager.Update(bookInfo);
                    }
                }
            }

            // The foreground sync starts however many covers were changed, even none.
            SyncDispatcher.Current.PerformForegroundSynchronization();
            
            // This detaches the handler attached by AttemptToEnableSync when sign-in was required,
            // so it fires only for that one sign-in.
            EventManager.Current.SignedInToNornelin -= SignedInToNorneLinHandler;
            LibraryDataSource2.ReLoadGroups();
            await BookShelfDataSource.RelodRecentItems();
        }
    }
}
