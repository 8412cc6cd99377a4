/*
 * Wraps the category storage class so local inserts and updates are stamped with the current time
 * and flagged dirty before saving. The normal list hides soft-deleted categories, but the sync
 * methods read the unfiltered base list. Deleting becomes a dirty soft delete when sync is
 * enabled, and a direct removal otherwise. Incoming user-created categories replace all stored
 * user-created ones while categories of other kinds are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synchronization.Managers;
using Client.ELNONIX.DAO;
using System.Threading.Tasks;
using Synchronization.Objects;
using Client.ELNONIX.Objects;
using Client.ELNONIX;

namespace Client.ELNONIX.Managers
{
    public class CategoryManager : CategoryDAO, ICategoryManager
    {
        public override async Task Insert(Client.ELNONIX.Objects.Category item)
        {
            item.LocalModified = DateTime.Now;
            item.IsDirty = true;

            await base.Insert(item);
        }

        public override async Task Update(Client.ELNONIX.Objects.Category item)
        {
            item.LocalModified = DateTime.Now;
            item.IsDirty = true;

            await base.Update(item);
        }

        public override async Task<CategoryCollection> GetList()
        {
            CategoryCollection categoryCollection = new CategoryCollection();
            // Calls the base list directly, so deleted items are filtered here rather than
            // re-entering this override.
            var results = await base.GetList();
            categoryCollection.AddRange(results.Where(item => !item.IsDeleted));
            return categoryCollection;
        }

        public async Task<IEnumerable<ICategory>> GetSyncUserCategories()
        {
            // Reads the unfiltered base list, so soft-deleted user categories are returned as
            // well.
            return (await base.GetList()).Where(item => item.Kind == CategoryKind.UserCreated).ToList();
        }

        public async Task Delete(Client.ELNONIX.Objects.Category item, bool isSyncEnabled)
        {
            // With sync on, the record stays stored as a deleted, dirty entry instead of being
            // removed.
            if (isSyncEnabled)
            {
                item.LocalModified = DateTime.Now;
                item.IsDeleted = true;
                item.IsDirty = true;
                await base.Update(item);
            }
            else
            {
                await Delete(item);
            }
        }

        public async Task InsertSyncUserCategories(IEnumerable<ICategory> items)
        {
            var tempResults = await base.GetList();
            var results = new CategoryCollection();
            // Keeps every non-user category, including soft-deleted ones, and drops all stored
            // user-created ones.
            results.AddRange(tempResults.Where(item => item.Kind != CategoryKind.UserCreated));
            // The cast is evaluated during AddRange, so an ICategory that is not this Category
            // type throws InvalidCastException; every accepted item is forced to UserCreated.
            results.AddRange(items.Cast<Client.ELNONIX.Objects.Category>().Select(item =>
            {
                item.Kind = CategoryKind.UserCreated;
                return item;
            }));
            await ReplaceCategories(results);
        }
    }
}
