/*
 * Keeps categories by loading the whole feed from the base class, changing that list in memory,
 * and saving all of it back; each write method does its own load-then-save. The base constructor
 * gets the feed name and the collection type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.ELNONIX.Objects;

namespace Client.ELNONIX.DAO
{
    public class CategoryDAO : DAOBase
    {
        /// <summary>
        /// Protected, so only derived classes can create an instance.
        /// </summary>
        protected CategoryDAO()
            : base("Categories.xml", typeof(CategoryCollection))
        {
        }

        public virtual async Task Insert(Category item)
        {
            var list = await LoadFeed();
            list.Add(item);
            await SaveFeed(list);
        }

        public async Task InsertList(IEnumerable<Category> items)
        {
            var list = await LoadFeed();
            foreach (var item in items)
            {
                list.Add(item);
            }

            await SaveFeed(list);
        }

        protected async virtual Task ReplaceCategories(IEnumerable<Category> items)
        {
            // The sequence is cast to IList, so callers must pass a type implementing IList or an
            // InvalidCastException is thrown.
            await SaveFeed((IList)items);
        }

        public virtual async Task<CategoryCollection> GetList()
        {
            return (CategoryCollection)await LoadFeed();
        }

        public virtual async Task Update(Category item)
        {
            var dataFeed = await LoadFeed();
            var cat = ((IEnumerable<Category>)dataFeed).Where(fItem => fItem.Id.Equals(item.Id));

            // If no item shares the Id, nothing is saved.
            var enumerable = cat as Category[] ?? cat.ToArray();
            if (enumerable.Any())
            {
                // Only the first match is replaced, at its own index.
                dataFeed[dataFeed.IndexOf(enumerable.First())] = item;
                await SaveFeed(dataFeed);
            }
        }

        protected async Task Delete(Category item)
        {
            var dataFeed = await LoadFeed();
            // The break removes one match and stops before the changed list is enumerated again;
            // the feed is saved even when nothing matched.
            foreach (var eItem in dataFeed.Cast<Category>().Where(eItem => eItem.Id.Equals(item.Id)))
            {
                dataFeed.Remove(eItem);
                break;
            }
            await SaveFeed(dataFeed);
        }
    }
}
