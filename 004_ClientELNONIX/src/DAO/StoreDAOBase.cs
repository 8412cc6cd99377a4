using System.Linq;
using System.Threading.Tasks;
using Client.ELNONIX.Objects;

namespace Client.ELNONIX.DAO
{
    /// <summary>
    /// Stores kept in an XML file of the data folder as a StoreCollection.
    /// </summary>
    public class StoreDAOBase : DAOBase
    {
        protected StoreDAOBase(string xmlFileName)
            : base(xmlFileName, typeof(StoreCollection))
        {
        }

        public async Task<StoreCollection> GetList()
        {
            return (StoreCollection)await LoadFeed();
        }

        public async Task Add(Store store)
        {
            var list = await GetList();
            AddWithId(list, store);
            await SaveFeed(list);
        }

        public async Task AddList(StoreCollection stores)
        {
            var list = await GetList();
            foreach (var store in stores)
            {
                AddWithId(list, store);
            }
            await SaveFeed(list);
        }

        /// <summary>
        /// Replaces the store with the same Id.
        /// </summary>
        public async Task Update(Store store)
        {
            var list = await GetList();
            int index = list.IndexOf(store);
            if (index > -1)
                list[index] = store;
            await SaveFeed(list);
        }

        /// <summary>
        /// Each store of a list has its own Id: one without an Id, or with one the list holds
        /// already, gets the next free one.
        /// </summary>
        private static void AddWithId(StoreCollection list, Store store)
        {
            if (store.Id == 0 || list.Any(item => item.Id == store.Id))
                store.Id = list.Select(item => item.Id).DefaultIfEmpty(0).Max() + 1;
            list.Add(store);
        }

        /// <summary>
        /// Removes the stores with the same Id as the given ones.
        /// </summary>
        public virtual async Task DeleteList(StoreCollection stores)
        {
            var list = await GetList();
            foreach (var store in stores)
            {
                int index = list.IndexOf(store);
                if (index > -1)
                    list.RemoveAt(index);
            }
            await SaveFeed(list);
        }
    }
}
