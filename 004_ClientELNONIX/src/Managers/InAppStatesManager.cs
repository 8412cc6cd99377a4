using System.Threading.Tasks;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Objects;

namespace Client.ELNONIX.Managers
{
    /// <summary>
    /// The purchase states of the in-app items, kept in the database.
    /// </summary>
    public class InAppStatesManager : InAppStateDao
    {
        public new async Task<InAppState> Get(string productId)
        {
            return await base.Get(productId);
        }

        public new async Task InsertOrUpdate(InAppState state)
        {
            await base.InsertOrUpdate(state);
        }
    }
}
