/*
 * Declares async storage for the sync log, which can be read whole or replaced as a whole
 * collection.
 */
using System.Threading.Tasks;
using Synchronization.Objects;

namespace Synchronization.DAO
{
    public interface ISyncLogDAO
    {
        Task<SyncLogCollection> GetList();
        Task ReplaceList(SyncLogCollection list);
    }
}
