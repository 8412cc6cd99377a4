/*
 * Shows a light-dismissable purchase popup that lists features and fills its three price buttons
 * from store listings. Show plays the opening storyboard and starts the price lookup. A purchase
 * button records its choice in _result and plays the closing storyboard, whose completion calls
 * Close. The base class's PopupClosed event then reports _result to Closed subscribers, so the
 * chosen option reaches callers only after the popup has actually closed.
 */
using System;
using Nornelin.Controls.Popups;
using Nornelin.InAppPurchases;
using Windows.ApplicationModel.Store;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Animation;


namespace Nornelin.Controls.Subscription
{
    public sealed partial class SubscriptionPopup : PopupBase
    {
        /// <summary>
        /// If the popup closes without a button click, such as by light dismiss, this keeps its
        /// default value, Cancel, the first enum member.
        /// </summary>
        private ClosedResult _result;

        public enum ClosedResult
        {
            Cancel,
            OneMo,
            SixMo,
            Unlim,
            UnlimFortumo
        }

        public SubscriptionPopup()
        {
            InitializeComponent();
            // Closing is routed through the base event so every close path reports a result, not
            // only the button paths.
            PopupClosed += BasePopupClosedHandler;
            IsLightDismissEnabled = true;
            FeaturesGrid.DataContext = new FeatureNames();
        }

        private void BasePopupClosedHandler(object sender, EventArgs e)
        {
            OnClosed(_result);
        }

        public override void Show()
        {
            base.Show();
            var openingTransition = (Storyboard)Resources["OpeningTransition"];
            openingTransition.Begin();
            // DisplayPrices is async void, so Show returns before the prices arrive, and the
            // buttons update later.
            DisplayPrices();
        }

        /// <summary>
        /// The three listings are awaited one after another. Each lookup has its own try, so one
        /// failed listing shows the placeholder without blocking the others.
        /// </summary>
        private async void DisplayPrices()
        {
            try
            {
                ButtonUnlim.Content =
                    (await InAppManager.Current.GetListingInfo("DiamondPackFullPrice"))
                        .FormattedPrice;
            }
            catch
            {
                ButtonUnlim.Content = "$...";
            }
            try
            {
                ButtonOneMo.Content =
                    (await InAppManager.Current.GetListingInfo("OneMoSub")).FormattedPrice;
            }
            catch
            {
                ButtonOneMo.Content = "$...";
            }
            try
            {
                ButtonSixMo.Content =
                    (await InAppManager.Current.GetListingInfo("SixMoSub")).FormattedPrice;
            }
            catch
            {
                ButtonSixMo.Content = "$...";
            }
        }

        /// <summary>
        /// Close runs only after the closing storyboard finishes, so the Closed result is raised
        /// after the animation.
        /// </summary>
        private void ClosingAnimationCompletedHandler(object sender, object e)
        {
            Close();
        }

        private void AnimateClosing()
        {
            var closingTransition = (Storyboard)Resources["ClosingTransition"];
            closingTransition.Begin();
        }

        public event EventHandler<ClosedResult> Closed;

        private void OnClosed(ClosedResult result)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<ClosedResult> handler = Closed;
            if (handler != null)
                handler(this, result);
        }

        private void OneMoClickHandler(object sender, RoutedEventArgs e)
        {
            _result = ClosedResult.OneMo;
            AnimateClosing();
        }

        private void SixMoClickHandler(object sender, RoutedEventArgs e)
        {
            _result = ClosedResult.SixMo;
            AnimateClosing();
        }

        private void UnlimClickHandler(object sender, RoutedEventArgs e)
        {
            _result = ClosedResult.Unlim;
            AnimateClosing();
        }

        private void OpeningCompleted(object sender, object e)
        {
            
        }

    }
}
