/*
 * Runs a foreground content sync through one shared dispatcher instance, with an optional progress
 * bar in a popup. PerformForegroundSynchronization skips the sync when sync is disabled in
 * settings, when a sync is already running, or when there is no internet. Otherwise it shows the
 * bar, calls SyncApiManager.Synchronize, reloads the bookshelf's recent items if content changed,
 * and hides the bar. The popup and its SyncProgressFlyout are built on first use and reused. The
 * popup is closed only when the flyout raises ScreenHidden at the end of its hide animation.
 */
using System;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.Settings;
using Reader.Functional.SyncAPI;
using Reader.Shared.Utilities;
using System.Threading.Tasks;
using Nornelin.DataModel;
using Synchronization.Objects;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.Sync
{
    public class SyncDispatcher
    {
        private SyncDispatcher()
        {
        }

        private static readonly SyncDispatcher _current = new SyncDispatcher();

        public static SyncDispatcher Current
        {
            get { return _current; }
        }

        private bool _showIndicatorOverride = false;
        
        public static async Task<bool> AccountExistsAndSignedIn()
        {
            var syncApi = new SyncApiManager();
            IStore account = await syncApi.GetAccount();
            // A null account, or one with an empty user name or password, counts as not signed in.
            return account != null && !string.IsNullOrEmpty(account.UserName) && !string.IsNullOrEmpty(account.Password);
        }

        private Popup _progressPopup = null;
        private bool _syncInProgress;

        /// <summary>
        /// Runs when the flyout's hide animation finishes, so the bar slides out before its popup
        /// closes.
        /// </summary>
        private void PregressScreenHiddenHandler(object sender, EventArgs e)
        {
            ProgressPopup.IsOpen = false;
        }

        /// <summary>
        /// Clears the in-progress flag, so the next foreground sync call is not skipped.
        /// </summary>
        public void ResetSyncProgress()
        {
            _syncInProgress = false;
        }

        private bool ShowIndicator
        {
            // True if the user setting is on, or if the most recent
            // PerformForegroundSynchronization call asked for the bar.
            get { return ContentSettings.Instance.IsSyncIndicatorEnabled || _showIndicatorOverride; }
        }

        private Popup ProgressPopup
        {
            get
            {
                // Built once, so ScreenHidden gets exactly one handler and later calls reuse the
                // same flyout.
                if (_progressPopup == null)
                {
                    _progressPopup = new Popup();
                    SyncProgressFlyout control = new SyncProgressFlyout();
                    control.ScreenHidden += PregressScreenHiddenHandler;
                    _progressPopup.Child = control;
                }
                return _progressPopup;
            }
        }

        private void ShowProgress()
        {
            // The popup must be open before the show animation starts, or the animation would run
            // on a control that is not displayed.
            ProgressPopup.IsOpen = true;
            (ProgressPopup.Child as SyncProgressFlyout).Show();
        }

        private void HideProgress()
        {
            (ProgressPopup.Child as SyncProgressFlyout).Hide();
        }

        public async void MakeSyncableAndSynchronize(BookInfo book)
        {
            book.SynchronizationEnabled = true;
            book.IsNew = false;

            var manager = new BookInfoManager();
            // The update is awaited, so the book is saved before the sync starts.
            await manager.Update(book);
            PerformForegroundSynchronization();
        }

        public void PerformForegroundSynchronization()
        {
            PerformForegroundSynchronization(false);
        }

        public async void PerformForegroundSynchronization(bool showIndicatorOverride)
        {
            // Stored before the checks, so every call replaces the value that ShowIndicator reads,
            // even a call that returns early.
            _showIndicatorOverride = showIndicatorOverride;
            if (!ContentSettings.Instance.IsSyncEnabled) return;
            if (_syncInProgress) return;
            if (!WebUtilities.IsInternetAvailable()) return;
            // Set before the first await, so a second call arriving during the sync returns at the
            // in-progress check.
            _syncInProgress = true;
            try
            {
                // A thread with no core window has nowhere to show the bar, so no UI is touched
                // there.
                if (CoreWindow.GetForCurrentThread() != null && ShowIndicator)
                {
                    ShowProgress();
                }
                var syncApi = new SyncApiManager();
                var contentSyncronized = await syncApi.Synchronize();
                if (contentSyncronized)
                {
                    await BookShelfDataSource.RelodRecentItems();
                }
                if (CoreWindow.GetForCurrentThread() != null && ShowIndicator)
                {
                    HideProgress();
                }
            }
            catch (Exception)
            {
                // Hidden without the setting check, so a failed sync never leaves the bar showing;
                // skipped when this thread has no core window to show the bar on.
                if (CoreWindow.GetForCurrentThread() != null)
                {
                    HideProgress();
                }
            }
            // Reached after both a normal finish and a caught exception, so the flag never stays
            // set after a sync ends.
            _syncInProgress = false;
        }
    }
}
