/*
 * Passes the file name active_stores.xml to the shared store base class.
 */
using Client.ELNONIX.Objects;

namespace Client.ELNONIX.DAO
{
    public class ActiveStoreDAO : StoreDAOBase
    {
        public ActiveStoreDAO()
            : base("active_stores.xml")
        {
        }
    }
}
