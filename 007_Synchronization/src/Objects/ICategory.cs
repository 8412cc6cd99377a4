/*
 * Local user category whose dirty, deleted, timestamp and version fields SyncCategoryManager maps
 * to SyncCategory.
 */
using System;

namespace Synchronization.Objects
{
    public interface ICategory
    {
        string Name { get; set; }
        Guid? Id { get; set; }
        bool IsDirty { get; set; }
        bool IsDeleted { get; set; }
        DateTime LocalModified { get; set; }
        Guid? Version { get; set; }
    }
}
