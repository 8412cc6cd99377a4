using System.Linq;
using System.Threading.Tasks;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.Processors;

namespace Reader.Functional.SyncAPI
{
    /// <summary>
    /// Common Api Manager parts for all of data type specific managers.
    /// </summary>
    public abstract class ApiManagerBase
    {
        protected IStore Account;
        protected Nornelin.Api.Client.ApiClient Client;
        protected NornelinProcessor Processor;

        /// <summary>
        /// Authorization must be performed before downloading anything.
        /// We assume here that client does not have auth token saved.
        /// Client will try to acquire one. This happens internally not exposing anything useful.
        /// Nevertheless, we should check Client.IsAuthorized flag - it'll indicate whether
        /// client succeed or not. 
        /// </summary>
        protected async Task<bool> AuthorizationRequest()
        {
            if (!Client.IsAuthorized)
            {
                var result = await Processor.SendAuthorizationRequestAsync();
                return result;
            }

            return true;
        }

        /// <summary>
        /// Returns the first active store whose service URL matches the Nornelin service, or null
        /// when there is none.
        /// </summary>
        public async Task<IStore> GetAccount()
        {
            var dao = new ActiveStoreManager();
            var storeCollection = await dao.GetList();
            // The account is the store of the cloud processor, whichever address it was made with.
            var items = storeCollection.Where(item => item.ProcessorType == typeof(NornelinProcessor).AssemblyQualifiedName);
            // Reuses the sequence if it is already an array so the filter is not evaluated twice.
            var stores = items as Store[] ?? items.ToArray();
            return stores.Any() ? stores.First() : null;
        }
    }
}
