/*
 * Shows the category list, wraps each category in CategoryEx to add a localized description and a
 * selection flag, and keeps only user-created categories selectable. On load, BindCollection
 * fetches the categories, system ones included, and makes the wrapped list the DataContext. Each
 * selection change drops system items before being passed on to SelectionChanged subscribers.
 * Delete removes the selected categories from every book, then deletes each one, then rebinds the
 * list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Nornelin.Localization;
using Nornelin.Settings;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Synchronization.Objects;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Category = Client.ELNONIX.Objects.Category;
using Windows.UI.Xaml.Markup;
using System.Runtime.InteropServices.WindowsRuntime;


namespace Nornelin.Categories {
    public sealed partial class CategoriesControl {
        #region C.tor
        public CategoriesControl() {
            InitializeComponent();
            Loaded += LoadedHandler;
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Only Id, Name, Kind and Version are copied in here, and ToBase copies back the same
        /// four.
        /// </summary>
        public class CategoryEx : Category {
            public CategoryEx(Category category) {
                Id = category.Id;
                Name = category.Name;
                Kind = category.Kind;
                Version = category.Version;
            }
            public string Description {
                get {
                    // Every kind other than UserCreated gets the system-category text.
                    return Kind != CategoryKind.UserCreated ? AppResourceManager.Current.GetString("CategoriesPage_SystemCategory") : AppResourceManager.Current.GetString("CategoriesPage_UserCategory");
                }
            }
            public bool IsSelected { get; set; }
            public Category ToBase() {
                return new Category {
                    Id = Id,
                    Name = Name,
                    Kind = Kind,
                    Version = Version
                };
            }
        }
        #endregion

        #region Events
        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<Category> EditClicked;
        private void OnEditClicked(Category e) {
            // Copying the handler to a local first means the null check and the call use the same
            // delegate.
            var eventHandler = EditClicked;
            if (eventHandler != null)
                eventHandler(this, e);
        }
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            var eventHandler = SelectionChanged;
            if (eventHandler != null)
                eventHandler(sender, e);
        }
        #endregion

        #region Event handling
        private void LoadedHandler(object sender, RoutedEventArgs routedEventArgs) {
            BindCollection();
        }
        #endregion

        #region Control methods
        /// <summary>
        /// Being async void, callers cannot await the rebind. DataContext stays null, so the list
        /// is empty, until the fetch finishes.
        /// </summary>
        public async void BindCollection() {
            DataContext = null;

            List<CategoryEx> categoryExes;

            var categories = await new SystemCategoriesManager().GetListWithSystemCategories();
            categoryExes = GetExList(categories);

            DataContext = categoryExes;
        }
        public void ClearSelections() {
            CategoriesList.SelectedItems.Clear();
        }
        #endregion

        #region Helper methods
        private List<CategoryEx> GetExList(IEnumerable<Category> categories) {
            return categories.Select(item => new CategoryEx(item)).ToList();
        }
        private void SelectionChangedHandler(object sender, SelectionChangedEventArgs e) {
            FilterOutSystemItems();
            OnSelectionChanged(sender, e);
        }
        /// <summary>
        /// Indexes are gathered in ascending order, then reversed so each removal leaves the
        /// indexes still to be removed unchanged. With system items at 1 and 3, removing 3 and then
        /// 1 works; removing 1 first would shift the item at 3 down to 2.
        /// </summary>
        private void FilterOutSystemItems() {
            var systemCatIndexes = new List<int>();
            for (var i = 0; i < CategoriesList.SelectedItems.Count; i++) {
                if (((CategoryEx) CategoriesList.SelectedItems[i]).Kind != CategoryKind.UserCreated)
                    systemCatIndexes.Add(i);
            }
            systemCatIndexes.Reverse();
            foreach (var index in systemCatIndexes) {
                CategoriesList.SelectedItems.RemoveAt(index);
            }
        }
        private void EditClickHandler(object sender, RoutedEventArgs e) {
            // The button's DataContext is its row's item, a CategoryEx, raised as a Category.
            OnEditClicked((Category) ((Button) sender).DataContext);
        }
        private async Task RemoveDeletedCategoriesFromBooks(CategoryEx[] categories) {
            var manager = new BookInfoManager();
            var bookInfos = await manager.GetList();

            foreach (var info in bookInfos) {
                // Picks this book's categories whose Id is among the deleted ones, keeping only
                // those the book itself marks as user-created.
                var deletedCategories =
                    (from category in info.Categories
                        join deletedCategory in categories on category.Id equals deletedCategory.Id
                        where category.Kind == CategoryKind.UserCreated
                        select category).ToArray();

                if (deletedCategories.Any()) {
                    // This left outer join keeps only categories with no match, so a book with A,
                    // B and C where B was deleted ends up with A and C.
                    var newCategories = from category in info.Categories
                        join oldCategory in deletedCategories on category.Id equals oldCategory.Id
                            into gj
                        from subCat in gj.DefaultIfEmpty()
                        where subCat == null
                        select category;

                    info.Categories = newCategories.ToArray();

                    // Only books whose category list changed are written back.
                    await manager.Update(info);
                }
            }
        }
        public async Task Delete() {
            // Books are cleaned before any category is deleted. Each deletion passes the current
            // sync setting, and the final rebind is not awaited.
            await RemoveDeletedCategoriesFromBooks(CategoriesList.SelectedItems.OfType<CategoryEx>().ToArray());
            var mngr = new CategoryManager();
            foreach (var item in CategoriesList.SelectedItems) {
                await mngr.Delete(((CategoryEx) item).ToBase(), ContentSettings.Instance.IsSyncEnabled);
            }
            BindCollection();
        }
        #endregion
    }
}
