using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.Localization;

namespace Nornelin.Categories
{
    /// <summary>
    /// Объект-распорядитель получения списка категорий с включением трех системных
    /// </summary>
    public class SystemCategoriesManager
    {
        /// <summary>
        /// Метод разбора системных категорий и добавления их в список, в случае их отсутствия
        /// </summary>
        /// <returns> Список категорий, включая категории, объявленные системными </returns>
        public async Task<CategoryCollection> GetListWithSystemCategories()
        {
            var cm = new CategoryManager();
            var list = await cm.GetList();

            // When at least one item has a kind other than 255, the list is treated as already
            // holding the system categories and is only localized.
            if (list.Any(item => (int) item.Kind != 255))
            {
                LocalizeSystemCategories(list);
                return list;
            }

            // Otherwise the three system categories are built, stored first and then put at the
            // head of the list, so they come before any kind 255 items.
            var systemCategories = AddSystemCategories(new CategoryCollection());
            await cm.InsertList(systemCategories);
            list.InsertRange(0, systemCategories);
            return list;
        }

        /// <summary>
        /// Метод, перебирающий список категорий и локализующий системные, так как полученные в ответе на запрос имена записаны англоязычными, независимо от содержимого базы данных
        /// </summary>
        /// <param name="items"> Запрошенный список категорий </param>
        private void LocalizeSystemCategories(IEnumerable<Category> items)
        {
            // Items of kind 255 keep their stored names; every other kind is renamed from
            // resources.
            foreach (Category cat in from cat in items where (int) cat.Kind != 255 select cat)
            {
                // The resource key is "SystemCategory_" plus the numeric kind, so each such kind
                // needs a matching string resource.
                cat.Name = AppResourceManager.Current.GetString("SystemCategory_" + (int) cat.Kind);
            }
        }

        /// <summary>
        /// Метод, добавляющий системные категории в коллекцию
        /// </summary>
        /// <param name="list"> Список категорий при отсутствии системных </param>
        /// <returns> Список категорий с добавленными системными </returns>
        private CategoryCollection AddSystemCategories(CategoryCollection list)
        {
            // These three categories get no Id here; the order added is the order shown: ToRead,
            // Reading, Read.
            list.Add(new Category
                {
                    Name = AppResourceManager.Current.GetString("SystemCategory_" + (int) CategoryKind.ToRead),
                    Kind = CategoryKind.ToRead
                });
            list.Add(new Category
                {
                    Name = AppResourceManager.Current.GetString("SystemCategory_" + (int) CategoryKind.Reading),
                    Kind = CategoryKind.Reading
                });
            list.Add(new Category
                {
                    Name = AppResourceManager.Current.GetString("SystemCategory_" + (int) CategoryKind.Read),
                    Kind = CategoryKind.Read
                });

            return list;
        }
    }
}
