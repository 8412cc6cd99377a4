/*
 * Passes a fixed XML file name to the shared store data-access base class.
 */
namespace Client.ELNONIX.DAO
{
    public class PredefinedStoreDAO : StoreDAOBase
    {
        public PredefinedStoreDAO() : base("predefined_stores.xml") { }
    }
}
