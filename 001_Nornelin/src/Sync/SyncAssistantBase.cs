using System;
using System.Linq;
using System.Threading.Tasks;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.AppResuming;
using Nornelin.Events;
using Nornelin.Localization;
using Nornelin.Stores;
using Windows.UI.Popups;
using Reader.Functional.Processors;
using Windows.UI.Xaml.Controls;
using Window = Windows.UI.Xaml.Window;

namespace Nornelin.Sync
{
    /// <summary>
    /// Represents an base behaviour of the sync assistant.
    /// </summary>
    public class SyncAssistantBase
    {
        /// <summary>
        /// Gets the nornelin store.
        /// </summary>
        /// <returns>Nornelin store.</returns>
        protected async Task<IStore> GetNornelinStore()
        {
            var manager = new ActiveStoreManager();
            var activeStores = await manager.GetList();

            // A store counts as the Nornelin store when its processor type equals the
            // assembly-qualified name of NornelinProcessor.
            var stores = activeStores.Where(store => store.ProcessorType == typeof (NornelinProcessor).AssemblyQualifiedName);
            var arrayStores = stores as Store[] ?? stores.ToArray();
            // Returns null when no active store matches; with several matches the first one in
            // list order is used.
            var nornelinStore = arrayStores.Any() ? arrayStores.First() : null;

            return nornelinStore;
        }

        /// <summary>
        /// Signed in to book viser handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void SignedInToNorneLinHandler(object sender, EventArgs e)
        {
            // Runs the derived class's enable logic once the reader has signed in.
            EnableSync();
        }

        /// <summary>
        /// Enables the sync.
        /// </summary>
        protected virtual void EnableSync()
        {
        }

        /// <summary>
        /// Attempts to enable the synchronization.
        /// </summary>
        public async void AttemptToEnableSync()
        {
            // Sync needs an existing, signed-in account; otherwise the reader is told and sent to
            // sign in instead of enabling now.
            if (!await SyncDispatcher.AccountExistsAndSignedIn())
            {
                var syncRequiresLoginMessage = new MessageDialog(AppResourceManager.Current.GetString("SyncAssistant_SignInNeededForSyncMessage"));
                await syncRequiresLoginMessage.ShowAsync();

                var store = await GetNornelinStore();
                if (store != null)
                {
                    // Subscribed before navigation so EnableSync runs when sign-in completes; the
                    // derived EnableSync removes the subscription.
                    EventManager.Current.SignedInToNornelin += SignedInToNorneLinHandler;
                    ((Frame)Window.Current.Content).Navigate(typeof(StoreSignInPage), new ObjectSerializer().SerializeParameters(new object[] { store }));
                }

                // Without a matching store there is nowhere to sign in, so the attempt ends after
                // the message.
                return;
            }

            EnableSync();
        }
    }
}
