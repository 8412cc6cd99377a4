using Nornelin.Controls.Popups;
using Nornelin.InAppPurchases;
using Nornelin.Localization;
using System;
using Windows.ApplicationModel.Store;
using Windows.Globalization.NumberFormatting;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace Nornelin.Controls.Promo
{
    public sealed partial class TrialBand
    {
        /// <summary>
        /// Raised only after the store purchase offer reports success; a cancelled or failed offer
        /// raises nothing.
        /// </summary>
        public event EventHandler AppPurchased;

        public TrialBand()
        {
            InitializeComponent();
            // The control is its own binding source, so the XAML can bind to DaysRemaining
            // directly.
            DataContext = this;
        }

        private void OnAppPurchased()
        {
            EventHandler appPurchased = AppPurchased;
            if (appPurchased != null) appPurchased(this, EventArgs.Empty);
        }

        /// <summary>
        /// Async void, so an exception from the purchase offer is not returned to any caller.
        /// </summary>
        private async void BuyTapHandler(object sender, TappedRoutedEventArgs e)
        {
            if (await InAppManager.Current.ShowAppPurchaseOffer())
                OnAppPurchased();
        }

        public int DaysRemaining
        {
            get
            {
                return InAppManager.Current.DaysRemainingInTrial;
            }
        }
    }
}
