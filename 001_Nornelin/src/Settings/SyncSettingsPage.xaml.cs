/*
 * Settings flyout page with three toggles, for sync, background sync and the sync indicator. Each
 * toggle is a property that raises PropertyChanged. The constructor copies the stored
 * ContentSettings values into the fields. Once the page has loaded inside its Popup, closing that
 * Popup runs SaveSettings. SaveSettings checks the account sign-in first and then writes the
 * toggles back. A change to background sync also turns the background sync registration off or on.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Security.Credentials;
using Windows.Storage;
using Windows.UI.ApplicationSettings;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using Windows.UI.ViewManagement;
using Nornelin.BackgroundOperations;
using Nornelin.Common;
using Nornelin.Controls.Popups;
using Nornelin.Logs;
using Nornelin.Sync;
using Callisto.Controls;

namespace Nornelin.Settings
{
    public sealed partial class SyncSettingsPage : LayoutAwarePage, INotifyPropertyChanged
    {
        public SyncSettingsPage()
        {
            // The toggles start from the saved settings, which closing the flyout writes back.
            _isSyncEnabled = ContentSettings.Instance.IsSyncEnabled;
            _isBackgroundSyncEnabled = ContentSettings.Instance.IsBackgroundSyncEnabled;
            _isSyncIndicatorEnabled = ContentSettings.Instance.IsSyncIndicatorEnabled;
            // The fields are filled before InitializeComponent, so the bound properties already
            // hold the saved values when the markup is built.
            InitializeComponent();
            Loaded += LoadedHandler;
        }

        private bool _isSyncEnabled;
        private bool _isBackgroundSyncEnabled;
        private bool _isSyncIndicatorEnabled;

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // This is a hard cast: the page must be the child of a Popup when it loads, or an
            // InvalidCastException is thrown.
            var p = (Popup)Parent;
            p.Closed += FlyoutClosedHandler;
        }

        private void FlyoutClosedHandler(object sender, object e)
        {
            SaveSettings();
        }

        public bool IsSyncEnabled
        {
            get { return _isSyncEnabled; }
            set
            {
                _isSyncEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsBackgroundSyncEnabled
        {
            get { return _isBackgroundSyncEnabled; }
            set
            {
                _isBackgroundSyncEnabled = value;
                OnPropertyChanged();
            }
        }

        private async void SaveSettings()
        {
            // Saving goes on only after this check finishes, which is after the flyout has already
            // closed.
            var signedIn = await SyncDispatcher.AccountExistsAndSignedIn();
            if (!signedIn)
            {
                // When not signed in, saving is blocked only if sync is on. Example: signed out,
                // sync on, indicator changed: the message is shown and none of the three settings
                // is written.
                if (IsSyncEnabled)
                {
                    DialogManager.ShowMessage("", "You need to signin to your Nornelin account first.");
                    return;
                }
            }
            // The sync indicator and sync are written as they are. Background sync is compared
            // with its stored value first.
            SaveSyncIndicator();
            SaveSync();
            SaveBackgroundSync();
        }

        private void SaveSyncIndicator()
        {
            ContentSettings.Instance.IsSyncIndicatorEnabled = IsSyncIndicatorEnabled;
        }

        private void SaveSync()
        {
           ContentSettings.Instance.IsSyncEnabled = IsSyncEnabled;
        }

        private void SaveBackgroundSync()
        {
            // If the value is unchanged, this returns early and the background registration is
            // left as it is. Example: stored true and toggle true means nothing happens.
            if (ContentSettings.Instance.IsBackgroundSyncEnabled == IsBackgroundSyncEnabled)
                return;
            ContentSettings.Instance.IsBackgroundSyncEnabled = IsBackgroundSyncEnabled;

            if (!IsBackgroundSyncEnabled)
            {
                BackgroundSyncManager.Current.DisableBackgroundSync();
            }
            else
            {
                // The new value is stored before access is requested. The continuation calls
                // EnableBackgroundSync once the request completes, and the access status it
                // returns is not read.
                var status = BackgroundExecutionManager.RequestAccessAsync().GetAwaiter();
                status.OnCompleted(()=>BackgroundSyncManager.Current.EnableBackgroundSync());
            }
        }

        /// <summary>
        /// The `new` keyword hides an inherited member of the same name. OnPropertyChanged raises
        /// only this event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name, so setting IsSyncEnabled raises the event
        /// with "IsSyncEnabled". The setters raise it even when the value is unchanged.
        /// </summary>
        private void OnPropertyChanged([global::System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            // Closing the Popup fires its Closed event, and that is how the settings are saved.
            var p = Parent as Popup;
            if (p != null)
                p.IsOpen = false;
            // The system settings pane is reopened unless the app is in the snapped view.
            if (ApplicationView.Value != ApplicationViewState.Snapped)
                SettingsPane.Show();
        }
        private void ShowLogsTappedHandler(object sender, TappedRoutedEventArgs e)
        {
            var s = new SettingsUIManager();
            s.ShowLogs();
        }

        public bool IsSyncIndicatorEnabled
        {
            get { return _isSyncIndicatorEnabled; }
            set
            {
                _isSyncIndicatorEnabled = value;
                OnPropertyChanged();
            }
        }
    }
}
