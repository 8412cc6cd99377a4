/*
 * Converts categories between the local ICategory store and the SyncCategory objects used by
 * synchronization. GetList reads the stored categories and maps each one to a SyncCategory.
 * InsertList drops deleted items, builds ICategory objects through the factory delegate, and hands
 * them to the store in one call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Synchronization.Objects;

namespace Synchronization.Managers
{
    public class SyncCategoryManager
    {
        private readonly ICategoryManager _categoryDaoManager;
        private readonly CategoryInstanceHandler _newCategoryInstanceHandler;

        public SyncCategoryManager(ICategoryManager categoryDaoManager,
            CategoryInstanceHandler newCategoryInstanceHandler)
        {
            _categoryDaoManager = categoryDaoManager;
            _newCategoryInstanceHandler = newCategoryInstanceHandler;
        }

        public async Task<IEnumerable<SyncCategory>> GetList()
        {
            var list = await _categoryDaoManager.GetSyncUserCategories();

            // Select is lazy, so mapping happens when the caller enumerates the result. A null Id
            // becomes Guid.Empty, and LocalModified is converted to UTC unless its Kind is already
            // Utc.
            return list.Select(item => new SyncCategory
            {
                Id = item.Id ?? Guid.Empty,
                DisplayName = item.Name,
                IsDeleted = item.IsDeleted,
                IsDirty = item.IsDirty,
                LocalModifiedUtc = item.LocalModified.ToUniversalTime(),
                Version = item.Version
            });
        }

        public async Task InsertList(IEnumerable<SyncCategory> list)
        {
            // Deleted categories are filtered out before conversion, so none of them reach the
            // store.
            await _categoryDaoManager.InsertSyncUserCategories(list
                .Where(item => !item.IsDeleted)
                .Select(item => CreateCategory(item)));
        }

        /// <summary>
        /// Copies the Id, name, timestamp and version onto a category object made by the factory
        /// delegate.
        /// </summary>
        private ICategory CreateCategory(SyncCategory item)
        {
            var category = _newCategoryInstanceHandler();
            category.Id = item.Id;
            category.Name = item.DisplayName;
            // DateTimeOffset.DateTime has Unspecified kind, which ToLocalTime treats as UTC before
            // converting it; when LocalModifiedUtc is null, the current UTC time is used as is.
            category.LocalModified = item.LocalModifiedUtc?.DateTime.ToLocalTime() ?? DateTime.UtcNow;
            category.Version = item.Version;
            return category;
        }

        /// <summary>
        /// Factory that returns the ICategory objects CreateCategory fills in.
        /// </summary>
        public delegate ICategory CategoryInstanceHandler();
    }
}
