/*
 * Shows a preview image of an in-app offer and an optional button for redeeming a code. The host
 * sets the write-only ImagePath and ShowRedeemCodeButton properties. Clicking redeem raises
 * ActionCalled, then opens the activation flyout, and type-to-search stays off until that flyout's
 * popup closes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using Nornelin.Controls;
using Windows.ApplicationModel.Search;
using Nornelin.Settings;

namespace Nornelin.InAppPurchases
{
    public sealed partial class InAppPreview : UserControl, IDismissable
    {
        public event EventHandler ActionCalled;
        private void OnActionCalled()
        {
            // With no handler attached, nothing is raised.
            if (ActionCalled != null)
                ActionCalled(this, EventArgs.Empty);
        }

        public InAppPreview()
        {
            InitializeComponent();
        }

        private void RedeemCodeClickHandler(object sender, RoutedEventArgs e)
        {
            // Listeners hear of the click before the flyout is shown.
            OnActionCalled();

            //keep typing from opening the search pane while the code redeem window is shown, allow it again when the window closes
            SearchPane.GetForCurrentView().ShowOnKeyboardInput = false;
            SettingsUIManager manager = new SettingsUIManager();
            // A new manager is created on each click, and the handler that turns search back on is
            // attached to the flyout it returns.
            manager.ShowActivationFlyout().PopupClosed += 
                (s, e1) => { SearchPane.GetForCurrentView().ShowOnKeyboardInput = true; };
        }

        public string ImagePath
        {
            set
            {
                // A null or empty path hides the whole scroll area and keeps the earlier image
                // source.
                if (String.IsNullOrEmpty(value))
                {
                    ImageScroll.Visibility = Visibility.Collapsed;
                    return;
                }
                PreviewImage.Source = new BitmapImage(new Uri("ms-appx://" + value, UriKind.RelativeOrAbsolute));
            }
        }

        public bool ShowRedeemCodeButton
        {
            set
            {
                RedeemCodeButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
