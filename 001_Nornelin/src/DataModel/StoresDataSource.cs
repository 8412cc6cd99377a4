/*
 * Keeps one shared, observable list of active stores. A static instance is created on first use,
 * and its constructor starts a load without awaiting it. ReloadStoresAsync repeats the same steps
 * on demand and refills the same collection in place.
 */
using System;
using System.Collections.ObjectModel;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using System.Threading.Tasks;
using Nornelin.Stores;


namespace Nornelin.DataModel
{
    /// <summary>
    /// Hold the list of stores.
    /// </summary>
    public class StoresDataSource
    {
        private static StoresDataSource current = new StoresDataSource();
        private ObservableCollection<IStore> activeStores = new ObservableCollection<IStore>();

        public StoresDataSource()
        {
            // The constructor returns before loading finishes, so ActiveStores can be empty at
            // first.
            LoadStoresAsync();
        }

        /// <summary>
        /// Loads the list of active stores.
        /// </summary>
        private async void LoadStoresAsync()
        {
            // Retrieve the stores.
            await this.ReloadStores();
        }

        public static async Task ReloadStoresAsync()
        {
            // Retrieve the stores.
            await current.ReloadStores();
        }

        private async Task ReloadStores()
        {
            StoresManager storesManager = new StoresManager();

            // Both lists are created, if needed, before the active list is read.
            await storesManager.CreatePredefinedListIfNeeded();
            await storesManager.CreateDefaultActiveList();

            StoreCollection resources = await new ActiveStoreManager().GetList();
            // Clearing instead of replacing keeps the instance that ActiveStores returns.
            activeStores.Clear();

            foreach (IStore store in resources)
            {
                // Add item to the original collection.
                activeStores.Add(store);
            }
        }

        public static ObservableCollection<IStore> ActiveStores
        {
            get
            {
                return StoresDataSource.current.activeStores;
            }
        }
    }
}
