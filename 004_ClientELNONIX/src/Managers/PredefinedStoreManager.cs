/*
 * Exposes the predefined store data access class as a manager without adding behaviour.
 */
using Client.ELNONIX.DAO;
using Client.ELNONIX.Objects;

namespace Client.ELNONIX.Managers
{
    public class PredefinedStoreManager : PredefinedStoreDAO
    {
        public PredefinedStoreManager()
        {

        }
    }
}
