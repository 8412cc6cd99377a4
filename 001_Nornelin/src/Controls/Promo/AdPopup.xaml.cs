/*
 * Shows a timed promotional popup offering the "DiamondPack" in-app item at a discount against
 * "DiamondPackFullPrice". Show starts the countdown and the opening storyboard, then fills a
 * PriceDisplay with both store prices and derives the percent-off label from them. A purchase
 * click either opens the store offer or reports that the item is owned, and then starts a chain of
 * storyboards that ends by stopping the timer, closing the popup and raising Closed. Storyboards
 * are looked up by key in Resources.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Popups;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Nornelin.Controls.Popups;
using Nornelin.InAppPurchases;
using Nornelin.Common;
using Windows.ApplicationModel.Store;
using Nornelin.Utilities;

namespace Nornelin.Controls.Promo
{
    public sealed partial class AdPopup : PopupBase
    {
        /// <summary>
        /// Started in Show and bound to TimerBlock there; stopped only in UnblurCompleted, at the
        /// end of the closing chain.
        /// </summary>
        private PromoTimer _timer;

        /// <summary>
        /// Invoked only from the success callback passed to ShowSimplePurchaseOffer; a null handler
        /// is skipped.
        /// </summary>
        Action _successfulPurchaseHandler;

        BitmapImage _blur;

        MemoryStream _stream;

        private const string _blurringImagePath = "ms-appx:///Images/InApps/Promo_Highlight_B.jpg";

        private const string _originalImagePath = "ms-appx:///Images/InApps/Promo_Highlight.jpg";

        public string TTS_Feature
        {
            get { return Localization.AppResourceManager.Current.GetString("InAppItemsManager_TTS"); }
        }

        /// <summary>
        /// Raised through OnClosed, both when the base popup reports PopupClosed and at the end of
        /// UnblurCompleted.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AdPopup" />.
        /// </summary>
        /// <param name="successfulPurchaseHandler">Действие, выполняемое после успешной покупки.</param>
        public AdPopup(Action successfulPurchaseHandler)
        {
            InitializeComponent();
            _successfulPurchaseHandler = successfulPurchaseHandler;
            _timer = new PromoTimer();
            // Both prices start empty, so the bound button shows no price until the listings
            // arrive in Show.
            ButtonContent = new PriceDisplay { OldPrice = "", NewPrice = "" };
            this.PurchaseButton.DataContext = ButtonContent;
            this.DataContext = this;
                     
            PopupClosed += BasePopupClosedHandler;
            IsLightDismissEnabled = true;
            // Puts the popup's left edge 480 pixels in from the window's right edge. For example,
            // a window width of 1366 gives an offset of 886.
            Popup.HorizontalOffset = Windows.UI.Xaml.Window.Current.Bounds.Width - 480;
        }

        private void BasePopupClosedHandler(Object sender, EventArgs e)
        {
            OnClosed();
        }

        protected PriceDisplay ButtonContent { get; set; }

        private void OnClosed()
        {
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it. The popup and its opening animation are already
        /// running while the prices load. Each listing is fetched in its own try block, so a
        /// failure blanks only that price.
        /// </summary>
        public override async void Show()
        {
            base.Show();
            _timer.Start();
            this.TimerBlock.DataContext = _timer;
            (Resources["OpeningTransition"] as Storyboard).Begin();
            
            Windows.ApplicationModel.Store.ProductListing productListing1 = null;
            Windows.ApplicationModel.Store.ProductListing productListing2 = null;
            try
            {
                productListing1 = await InAppManager.Current.GetListingInfo("DiamondPackFullPrice");
                ButtonContent.OldPrice = productListing1.FormattedPrice;
            }
            catch
            {
                ButtonContent.OldPrice = "";
            }
            
            try
            {
                productListing2 = await InAppManager.Current.GetListingInfo("DiamondPack");
                ButtonContent.NewPrice = productListing2.FormattedPrice;
            }
            catch
            {
                ButtonContent.NewPrice = "";
            }
            // Both formatted prices are parsed as currency values. If either listing failed, its
            // variable is still null, so the resulting exception, or a parse error, is swallowed
            // and PercentDealRun keeps its existing text.
            try
            {
                int percent = PercentUtilities.GetPercentOff(double.Parse(productListing1.FormattedPrice, System.Globalization.NumberStyles.Currency), double.Parse(productListing2.FormattedPrice, System.Globalization.NumberStyles.Currency));
                PercentDealRun.Text = percent + "%";
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Second step of the closing chain, after ClosingTransition. It starts the unblur, then
        /// waits 600 ms before beginning BlurBackTransition.
        /// </summary>
        private async void ClosingAnimationCompletedHandler(object sender, object e)
        {
            Unblur();
            await Task.Delay(600);
            (Resources["BlurBackTransition"] as Storyboard).Begin();
        }

        private async void PurchaseClickHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // When the item is not yet purchased, the offer call is not awaited, so the closing
            // animation starts at once. When it is owned, closing waits until the dialog is
            // dismissed.
            if (InAppItemsManager.Current.GetItemById("DiamondPack").PurchaseState != InAppItem.State.Purchased)
            {
                InAppManager.Current.ShowSimplePurchaseOffer("DiamondPack", () =>
                {
                    if (_successfulPurchaseHandler != null)
                    {
                        _successfulPurchaseHandler();
                    }
                }, null);
            }
            else
            {
                var message = new MessageDialog("You own this item");
                await message.ShowAsync();
            }
            AnimateClosing();
        }

        private void AnimateClosing()
        {
            (Resources["ClosingTransition"] as Storyboard).Begin();
        }

        private void Blur()
        {
            (Resources["BlurTransition"] as Storyboard).Begin();
        }

        private void Unblur()
        {
            (Resources["UnBlurTransition"] as Storyboard).Begin();
            
        }

        /// <summary>
        /// Starts the blur storyboard once the handled animation completes.
        /// </summary>
        private void OpeningCompleted(object sender, object e)
        {
            Blur();
        }

        /// <summary>
        /// Final step of the closing chain: stops the countdown, closes the base popup and raises
        /// Closed directly.
        /// </summary>
        private void UnblurCompleted(object sender, object e)
        {
            _timer.Stop();
            Close();
            OnClosed();
        }

    }

    /// <summary>
    /// Every setter raises a change notification, even when the new value equals the old one.
    /// </summary>
    public class PriceDisplay : Nornelin.Common.BindableBase
    {
        private string _oldPrice;

        private string _newPrice;

        public string OldPrice
        {
            get
            {
                return this._oldPrice;
            }
            set
            {
                this._oldPrice = value;
                this.OnPropertyChanged("OldPrice");
            }
        }

        public string NewPrice
        {
            get
            {
                return this._newPrice;
            }
            set
            {
                this._newPrice = value;
                this.OnPropertyChanged("NewPrice");
            }
        }
    }
}
