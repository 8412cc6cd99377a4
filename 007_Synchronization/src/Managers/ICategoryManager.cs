/*
 * Declares async reading and inserting of the user's categories; SyncCategoryManager converts
 * between these and SyncCategory objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Synchronization.Objects;

namespace Synchronization.Managers
{
    public interface ICategoryManager
    {
        Task<IEnumerable<ICategory>> GetSyncUserCategories();

        Task InsertSyncUserCategories(IEnumerable<ICategory> items);
    }
}
