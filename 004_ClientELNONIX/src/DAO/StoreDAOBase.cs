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
            list.Add(store);
            await SaveFeed(list);
        }

        public async Task AddList(StoreCollection stores)
        {
            var list = await GetList();
            foreach (var store in stores)
            {
                list.Add(store);
            }
            await SaveFeed(list);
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
