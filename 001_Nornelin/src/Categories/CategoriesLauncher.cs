using System.Collections.Generic;
using Windows.ApplicationModel.Search;
using Nornelin.DataModel.Objects;
using Nornelin.Settings;

namespace Nornelin.Categories
{
    /// <summary>
    /// Контроллер структуры запуска разных страниц окна "Категории"
    /// </summary>
    public class CategoriesLauncher
    {
        /// <summary>
        /// Метод, запускающий окно "Категории"
        /// </summary>
        /// <param name="books"> Книги для добавления в категорию </param>
        public static void OpenCategoriesFlyout(IEnumerable<BookCover> books)
        {
            // Keyboard input would otherwise open the search pane while the user types a category
            // name, so it stays off until the flyout closes.
            SearchPane.GetForCurrentView().ShowOnKeyboardInput = false;
            var categories = new SettingsUIManager().ShowCategoriesFlyout();
            // Restoring in PopupClosed turns keyboard search back on however the flyout is
            // dismissed.
            categories.PopupClosed += (s, args) => { SearchPane.GetForCurrentView().ShowOnKeyboardInput = true; };
            categories.AddBooks(books);
        }
    }
}
