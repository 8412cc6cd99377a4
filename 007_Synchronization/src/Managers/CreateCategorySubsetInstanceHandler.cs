/*
 * Factory callback that yields an ICategorySubset; SyncManager passes it on to SyncStorage.
 */
using Synchronization.Objects;

namespace Synchronization.Managers
{
    public delegate ICategorySubset CreateCategorySubsetInstanceHandler();
}
