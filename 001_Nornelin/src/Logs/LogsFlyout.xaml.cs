using Nornelin.Common;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Objects;
using Synchronization.Objects;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.ViewManagement;

namespace Nornelin.Logs
{
    /// <summary>
    /// A basic page that provides characteristics common to most applications.
    /// </summary>
    public sealed partial class LogsFlyout : LayoutAwarePage
    {
        public LogsFlyout()
        {
            InitializeComponent();
            SizeChanged += SizeChangedHandler;
        }

        SyncLogCollection _logs;

        void SizeChangedHandler(object sender, Windows.UI.Xaml.SizeChangedEventArgs e)
        {
            // Scales by the square of height over 768, e.g. 384 gives 0.5 and a list height of
            // 192.
            double ratio = e.NewSize.Height / 768;
            LogListView.Height = e.NewSize.Height * ratio;
        }

        /// <summary>
        /// Loads the logs once per page instance; later filters reuse the cached collection, so
        /// entries written after the first load are not shown.
        /// </summary>
        async Task<SyncLogCollection> GetLogs()
        {
            if (_logs == null)
            {
                _logs = (await new SyncLogDAO().GetList());
            }
            return _logs;
        }

        /// <summary>
        /// Async void, so exceptions from GetList are not observed by the caller.
        /// </summary>
        async void FillInSyncLog()
        {
            SyncLogCollection item = await GetLogs();
            // Newest attempts first.
            List<SyncLog> logList = (from syncItem in item
                                     where syncItem.ErrorType == SyncLog.LogType.Sync
                                     orderby syncItem.SynchronizationAttemptedAt descending
                                     select syncItem).ToList();
            this.LogListView.ItemsSource = logList;
        }

        async void FillInFileErrorLog()
        {
            SyncLogCollection item = await GetLogs();
            List<SyncLog> logList = (from syncItem in item
                                     where syncItem.ErrorType == SyncLog.LogType.GetFile
                                     orderby syncItem.SynchronizationAttemptedAt descending
                                     select syncItem).ToList();
            this.LogListView.ItemsSource = logList;
        }

        async void FillInOtherErrorLog()
        {
            SyncLogCollection item = await GetLogs();
            List<SyncLog> logList = (from syncItem in item
                                     where syncItem.ErrorType == SyncLog.LogType.Other
                                     orderby syncItem.SynchronizationAttemptedAt descending
                                     select syncItem).ToList();
            this.LogListView.ItemsSource = logList;
        }

        #region Page state management

        /// <summary>
        /// Populates the page with content passed during navigation. Any saved state is also
        /// provided when recreating a page from a prior session.
        /// </summary>
        /// <param name="navigationParameter">The parameter value passed to
        /// <see cref="Frame.Navigate(Type, Object)"/> when this page was initially requested.
        /// </param>
        /// <param name="pageState">A dictionary of state preserved by this page during an earlier
        /// session.  This will be null the first time a page is visited.</param>
        protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {

        }

        /// <summary>
        /// Preserves state associated with this page in case the application is suspended or the
        /// page is discarded from the navigation cache.  Values must conform to the serialization
        /// requirements of <see cref="SuspensionManager.SessionState"/>.
        /// </summary>
        /// <param name="pageState">An empty dictionary to be populated with serializable state.</param>
        protected override void SaveState(Dictionary<String, Object> pageState)
        {
        }

        #endregion

        void BackClickedHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // Only closes when hosted directly in a Popup; otherwise the click does nothing.
            Popup popup = this.Parent as Popup;

            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }
        /// <summary>
        /// Index 0 is Sync, 1 is File errors, and any other index, including -1 for no selection,
        /// falls to Other errors.
        /// </summary>
        void LogSelectionChangedHandler(object sender, Windows.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            
            // Order must match the ComboBoxItem order in LogsFlyout.xaml.
            switch (comboBox.SelectedIndex)
            {
                case 0:
                    FillInSyncLog();
                    break;
                case 1:
                    FillInFileErrorLog();
                    break;
                default:
                    FillInOtherErrorLog();
                    break;
            }
        }
    }
}
