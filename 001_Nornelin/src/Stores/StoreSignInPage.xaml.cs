using Client.ELNONIX.DAO;
using Client.ELNONIX.Objects;
using Nornelin.AppResuming;
using Nornelin.Common;
using Nornelin.Events;
using Nornelin.Localization;
using Reader.Functional.Processors;
using System;
using System.Collections.Generic;
using Windows.System;
using Windows.UI.Xaml;

namespace Nornelin.Stores
{
    /// <summary>
    /// Signs in to the store it is given (a serialized IStore): the store's processor checks
    /// the user name and password, and on success the store keeps them in the active list and
    /// EventManager tells of the sign-in. Signing up and a forgotten password go to the store's
    /// web pages.
    /// </summary>
    public sealed partial class StoreSignInPage : LayoutAwarePage
    {
        private Store store;

        public StoreSignInPage()
        {
            this.InitializeComponent();
        }

        protected override void LoadState(object navigationParameter, Dictionary<string, object> pageState)
        {
            store = (Store)new ObjectSerializer().DeserializeParameters(navigationParameter)[0];
            storeName.Text = store.Name ?? "";
            userName.Text = store.UserName ?? "";
            signUpButton.Visibility = store.AllowsSignUp ? Visibility.Visible : Visibility.Collapsed;
            // The processor answers a password reset with the store's link.
            passwordButton.Visibility = store.HasPasswordResetFunctionality || !string.IsNullOrEmpty(store.ForgotPasswordLink) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Signing up and resetting the password are done on the store's web pages, whose
        /// addresses the processor answers with.
        /// </summary>
        private void SignUpClickHandler(object sender, RoutedEventArgs e)
        {
            var processor = StoreProcessorFactory.GetProcessor(store);
            processor.SignupResponseReceived += OpenLinkHandler;
            processor.SendSignUpRequest();
        }

        private void PasswordClickHandler(object sender, RoutedEventArgs e)
        {
            var processor = StoreProcessorFactory.GetProcessor(store);
            processor.PasswordRecovered += OpenLinkHandler;
            processor.SendPasswordResetRequest();
        }

        private async void OpenLinkHandler(bool success, string link)
        {
            if (!string.IsNullOrEmpty(link))
                await Launcher.LaunchUriAsync(new Uri(link));
        }

        private void SignInClickHandler(object sender, RoutedEventArgs e)
        {
            store.UserName = userName.Text;
            store.Password = password.Password;
            signInButton.IsEnabled = false;
            var processor = StoreProcessorFactory.GetProcessor(store);
            processor.AuthorizationResponseReceived += AuthorizationResponseReceivedHandler;
            processor.SendAuthorizationRequest();
        }

        private async void AuthorizationResponseReceivedHandler(bool success, string message)
        {
            signInButton.IsEnabled = true;
            if (!success)
            {
                // Without an error of its own, the server refused the name or password.
                messageBlock.Text = message ?? AppResourceManager.Current.GetString("StoreSignInPage_SignInRefused");
                return;
            }
            var activeStores = new ActiveStoreDAO();
            await activeStores.DeleteList(new StoreCollection { store });
            await activeStores.Add(store);
            EventManager.Current.ActivateSignedInToNornelin();
            if (Frame.CanGoBack)
                Frame.GoBack();
        }

        private void BackClickHandler(object sender, RoutedEventArgs e)
        {
            if (Frame.CanGoBack)
                Frame.GoBack();
        }
    }
}
