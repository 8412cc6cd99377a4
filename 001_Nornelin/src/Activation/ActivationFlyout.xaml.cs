/*
 * Runs the activation page that is shown inside a popup. The user's code is held in an
 * ActivationModel, which is also the DataContext. Submitting checks that the code is not empty and
 * that the Internet is reachable, then calls ActivationProcessor.Activate. If the service reports
 * the user already exists, it falls back to ReActivate. Only UserAddedWithNoDoubleOptin counts as
 * success: the page then marks the golden pack items as purchased, reloads the offers, closes its
 * popup and raises PopupClosed.
 */
using System;
using Nornelin.Common;
using Nornelin.Controls.Popups;
using Nornelin.InAppPurchases;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Animation;
using Reader.Shared.Utilities;

namespace Nornelin.Activation
{
    public sealed partial class ActivationFlyout : LayoutAwarePage
    {
        #region Fields

        /// <summary>
        /// Created once per page in the constructor; HandleSubmit passes this same instance to
        /// validation and to both service calls.
        /// </summary>
        private readonly ActivationModel _model;

        #endregion // Fields

        #region Constructors

        public ActivationFlyout()
        {
            InitializeComponent();
            _model = new ActivationModel();
            DataContext = _model;
        }

        #endregion // Constructors

        #region Events

        /// <summary>
        /// Raised by CloseFlyout, both after a successful activation and on Back.
        /// </summary>
        public event EventHandler PopupClosed;

        private void OnPopupClosed()
        {
            // Reading the delegate into a local means a handler removed between the null check and
            // the call cannot leave a null invocation.
            var handler = PopupClosed;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion // Events

        #region Methods

        private void ShowProgress()
        {
            ProgressIndicator.IsActive = true;
        }

        private void HideProgress()
        {
            ProgressIndicator.IsActive = false;
        }

        /// <summary>
        /// As async void, callers such as the click and key handlers cannot await it or observe its
        /// completion.
        /// </summary>
        private async void HandleSubmit()
        {
            Focus(FocusState.Programmatic);

            if (!ActivationHelper.IsDataValid(_model))
            {
                DialogManager.ShowMessage("", "Please enter the activation code.");
                return;
            }

            // The button stays disabled while requests are in flight; each failure path below
            // turns it back on, and the success path closes the page instead.
            ButtonSubmit.IsEnabled = false;
            ShowProgress();

            if (!WebUtilities.IsInternetAvailable())
            {
                HideProgress();
                DialogManager.ShowMessage("", "Please make sure the Internet connection is available and re-try.");
                ButtonSubmit.IsEnabled = true;
                return;
            }

            var processor = new ActivationProcessor();
            var result = await processor.Activate(_model);

            // A code already registered to this user comes back as UserAlreadyInDB; the ReRegister
            // result then replaces it and decides success.
            if (result == ActivationResult.UserAlreadyInDB)
            {
                result = await processor.ReActivate(_model);
            }

            // BadSerial, UnknownMistake or a second UserAlreadyInDB all end up in the error
            // branch.
            var successful = result == ActivationResult.UserAddedWithNoDoubleOptin;
            HideProgress();

            if (successful)
            {
                // The purchases are marked and the offers reloaded before the message and close,
                // so the shelf already reflects the unlock.
                await InAppManager.Current.MarkPurchasedGoldenPackItems();
                await DataModel.BookShelfDataSource.ReloadOffersS();
                DialogManager.ShowMessage("", "Activation successful!");
                CloseFlyout();
            }
            else
            {
                DialogManager.ShowMessage("", "Please make sure that you entered the code correctly!");
                ButtonSubmit.IsEnabled = true;
            }
        }

        #endregion // Methods

        #region Event Handlers

        private void DoneClickHandler(object sender, RoutedEventArgs e)
        {
            HandleSubmit();
        }

        private void KeyUpHandler(object sender, KeyRoutedEventArgs e)
        {
            // Every key is marked handled, not only Enter.
            e.Handled = true;
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                HandleSubmit();
            }
        }

        private void BackClickHandler(object sender, RoutedEventArgs e)
        {
            CloseFlyout();
        }

        private void CloseFlyout()
        {
            // When the page is not hosted in a Popup, only PopupClosed is raised.
            var popup = Parent as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }

            OnPopupClosed();
        }

        #endregion // Event Handlers
    }
}
