/*
 * Displays an about panel for the settings area. When the page loads, it shows the build string
 * from AppUtilities. Its tap handlers open an external web page, the privacy page, an activation
 * flyout, or a purchase restore behind a wait screen. The back handler closes the hosting Popup
 * and then reopens the system settings pane unless the app is snapped. Pointer handlers show a
 * hand cursor over links and an arrow when the pointer leaves.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Navigation;
using Nornelin.Common;
using Nornelin.Controls.Popups.WaitScreen;
using Nornelin.InAppPurchases;
using Nornelin.Settings;
using Nornelin.Utilities;
using Windows.UI.ViewManagement;
using NotificationsExtensions.TileContent;
using Windows.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.Search;
using Windows.UI.Popups;
using Nornelin.Controls;
using Nornelin.Controls.Popups;
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.System;
using Nornelin.Activation;

namespace Nornelin.About
{
    public sealed partial class AboutFlyout : LayoutAwarePage
    {
        public AboutFlyout()
        {
            InitializeComponent();
            // buildBlock exists only after InitializeComponent, so the build text is filled in
            // later, when Loaded fires.
            Loaded += LoadedHandler;
        }


        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            buildBlock.Text = Build;
        }

        #region Properties

        private string Build
        {
            get
            {
                return AppUtilities.Build;
            }
        }

        #endregion

        #region Handlers

        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            // The cast gives null when the page is not hosted directly in a Popup, and then
            // nothing is closed.
            var popup = base.Parent as Popup;
            if (popup != null)
                popup.IsOpen = false;
            // The settings pane is reopened only when the view is not snapped. Otherwise the user
            // is simply returned to the app.
            if (ApplicationView.Value != ApplicationViewState.Snapped)
                Windows.UI.ApplicationSettings.SettingsPane.Show();
        }

        #endregion

        #region Link Hover Handlers

        private void LinkPointerExitedHandler(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            Window.Current.CoreWindow.PointerCursor = new Windows.UI.Core.CoreCursor(Windows.UI.Core.CoreCursorType.Arrow, 1);
        }

        private void LinkPointerEnteredHandler(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            Window.Current.CoreWindow.PointerCursor = new Windows.UI.Core.CoreCursor(Windows.UI.Core.CoreCursorType.Hand, 1);
        }

        #endregion

        #region Clicked Handlers

        private async void NornelinLinkClickHandler(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("http://www.ebookreader.example"));
        }

        private void PrivacyLinkClickHandler(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // A new SettingsUIManager is created for each tap. No instance is kept on the page.
            SettingsUIManager settings = new SettingsUIManager();
            settings.OpenPrivacyPage();
        }

        private void ReddemLinkClickHandler(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Showing the search pane on typing is turned off so keystrokes in the activation
            // flyout don't open search. It is turned back on only when PopupClosed fires.
            SearchPane.GetForCurrentView().ShowOnKeyboardInput = false;
            SettingsUIManager settings = new SettingsUIManager();
            settings.ShowActivationFlyout().PopupClosed += delegate(object s, EventArgs e1)
                                                           {
                                                               SearchPane.GetForCurrentView().ShowOnKeyboardInput = true;
                                                           };
        }

        private void RestoreLinkClickHandler(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // The task hides the wait screen itself after the reload. If ReloadPurchasesSate
            // throws, the Hide call is never reached.
            WaitScreenDispatcher.Current.TaskToPerform = async () =>
            {
                await InAppManager.Current.ReloadPurchasesSate();
                WaitScreenDispatcher.Current.Hide();
            };
            WaitScreenDispatcher.Current.Show();
        }

        #endregion

    }
}
