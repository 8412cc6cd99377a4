/*
 * Switches synchronization on or off for a single book cover. HandleSyncClick looks at the cover's
 * current flag: if it is on, DisableSync turns it off; if it is off, the base class's
 * AttemptToEnableSync runs. That method checks sign-in first and either calls EnableSync at once
 * or calls it later from the sign-in handler. Both directions change nothing unless book info is
 * found for the cover's unique identifier.
 */
using System;
using Windows.UI.Popups;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.AppResuming;
using Nornelin.BackgroundOperations;
using Nornelin.DataModel;
using Nornelin.DataModel.Objects;
using Nornelin.Events;
using Nornelin.Localization;
using Nornelin.Settings;
using Nornelin.Stores;
using Windows.UI.Xaml.Controls;
using Window = Windows.UI.Xaml.Window;

namespace Nornelin.Sync
{
    /// <summary>
    /// Represents a behaviour of the sync assistant.
    /// </summary>
    public class SyncAssistant : SyncAssistantBase
    {
        /// <summary>
        /// Optional callback, checked for null before each use. It runs after the cover's flag
        /// changes so the caller can refresh the sync button.
        /// </summary>
        private readonly Action _toggleSyncButtonStateHandler;
        private readonly BookCover _cover;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncAssistant"/> class.
        /// </summary>
        /// <param name="cover">The cover.</param>
        /// <param name="toggleSyncButtonStateHandler">The toggle sync button state handler.</param>
        public SyncAssistant(BookCover cover, Action toggleSyncButtonStateHandler)
        {
            _cover = cover;
            _toggleSyncButtonStateHandler = toggleSyncButtonStateHandler;
        }

        /// <summary>
        /// Enables and disables the synchronization by sync button click.
        /// </summary>
        public void HandleSyncClick()
        {
            // The cover's in-memory flag, not the stored record, decides whether this click
            // disables or enables sync.
            if (_cover.SynchronizationEnabled)
            {
                DisableSync();
                return;
            }
     
            AttemptToEnableSync();
        }

        /// <summary>
        /// Disables the sync.
        /// </summary>
        private async void DisableSync()
        {
            var manager = new BookInfoManager();
            var bookInfo = await manager.GetByUID(_cover.UniqueIdentifier);

            // With no stored record, neither the cover flag nor the button changes.
            if (bookInfo != null)
            {
                // The cover and the stored record are both changed so the in-memory and persisted
                // states agree.
                _cover.SynchronizationEnabled = false;
                bookInfo.SynchronizationEnabled = false;
                await manager.Update(bookInfo);

                if (_toggleSyncButtonStateHandler != null)
                {
                    _toggleSyncButtonStateHandler();
                }
            }
        }

        /// <summary>
        /// Attempts to enable the synchronization.
        /// </summary>
        protected override async void EnableSync()
        {
            // On the first enable app-wide, the warning dialog is awaited before background access
            // is requested.
            if (!ContentSettings.Instance.IsSyncEnabled)
            {
                var syncDontAskMessage = new MessageDialog(AppResourceManager.Current.GetString("SyncAssistant_SyncOnWarning"));
                await syncDontAskMessage.ShowAsync();

                var asyncOperation =  Windows.ApplicationModel.Background.BackgroundExecutionManager.RequestAccessAsync().GetAwaiter();
                // This callback runs once the access request completes. It enables background sync
                // without inspecting what access was granted.
                asyncOperation.OnCompleted(() =>
                {
                    BackgroundSyncManager.Current.EnableBackgroundSync();
                });

                // These settings are set right away, without waiting for the access request to
                // finish.
                ContentSettings.Instance.IsSyncEnabled = true;
                ContentSettings.Instance.IsBackgroundSyncEnabled = true;
            }

            var manager = new BookInfoManager();
            var bookInfo = await manager.GetByUID(_cover.UniqueIdentifier);

            if (bookInfo == null)
            {
                return;
            }

            // The record is written only when the cover is off. A repeated call skips the update
            // but still runs the callback, raises the event and reloads the views.
            if (!_cover.SynchronizationEnabled)
            {
                _cover.SynchronizationEnabled = true;
                bookInfo.SynchronizationEnabled = true;
                await manager.Update(bookInfo);
            }
                
            if (_toggleSyncButtonStateHandler != null)
            {
                _toggleSyncButtonStateHandler();
            }

            EventManager.Current.ActivateBookSyncEnabled(_cover.UniqueIdentifier);
            // This removes the handler that AttemptToEnableSync added when sign-in was needed, so
            // later sign-ins do not re-enable sync. Removing a handler that was never added has no
            // effect.
            EventManager.Current.SignedInToNornelin -= SignedInToNorneLinHandler;
            LibraryDataSource2.ReLoadGroups();
            await BookShelfDataSource.RelodRecentItems();
        }
    }
}
