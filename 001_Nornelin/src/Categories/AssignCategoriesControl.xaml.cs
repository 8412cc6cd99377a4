/*
 * Lets the user tick categories for one or more books and writes the choice back to them. AddBooks
 * stores the books and starts ReloadCategories, which builds the category list, pre-ticks the
 * categories of a lone book and binds the list as DataContext. Save reads that same DataContext
 * list, so ReloadCategories must have finished first. Save then writes the ticked categories to
 * each stored book found by its file path and raises an event per book. After all books are
 * written, it reloads shelf and library data. The add button only forwards its tap as the AddClick
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Automation;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;

namespace Nornelin.Categories
{
    public sealed partial class AssignCategoriesControl
    {
        public AssignCategoriesControl()
        {
            InitializeComponent();
            // Gives the add button an accessible name taken from the localized resources.
            AutomationProperties.SetName(ButtonAdd, Nornelin.Localization.AppResourceManager.Current.GetString("PL_COMMON_VALUE_TapToAssignCAtegory"));

        }

        private void AddClickHandler(object sender, TappedRoutedEventArgs e)
        {
            OnAddClick(new RoutedEventArgs());
        }

        public event RoutedEventHandler AddClick;

        private readonly List<Nornelin.DataModel.Objects.BookCover> _books = new List<Nornelin.DataModel.Objects.BookCover>();

        public void AddBooks(IEnumerable<Nornelin.DataModel.Objects.BookCover> books)
        {
            // Clearing before AddRange replaces the earlier set, so a second call does not keep
            // books from the first.
            _books.Clear();
            _books.AddRange(books);
            // Not awaited: ReloadCategories is async void, so AddBooks returns before the list is
            // bound.
            ReloadCategories();
        }

        public async void ReloadCategories()
        {
            var cats = await new SystemCategoriesManager().GetListWithSystemCategories();

            var items = cats.Select(cat => new CategoriesControl.CategoryEx(cat)).ToList();

            // Only a single book has its current categories pre-ticked; with several books all
            // items start unticked.
            if (_books.Count() == 1)
            {
                foreach (var subset in _books[0].Categories)
                {
                    // Category kind UserCreated matches by Id; any other kind matches by kind alone. The
                    // break ticks only the first matching item per subset.
                    foreach (var item in items.Where(item => subset.Id.Equals(item.Id) && subset.Kind == CategoryKind.UserCreated || subset.Kind.Equals(item.Kind) && subset.Kind != CategoryKind.UserCreated))
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
            DataContext = null;
            DataContext = items;
        }

        private void OnAddClick(RoutedEventArgs e)
        {
            RoutedEventHandler handler = AddClick;
            if (handler != null) handler(this, e);
        }

        public async void Save()
        {
            // The cast needs DataContext to hold the list that ReloadCategories bound.
            var lst = ((List<CategoriesControl.CategoryEx>)DataContext);

            var selected = lst.Where(cat => cat.IsSelected).ToArray();
            var BookInfoManager = new BookInfoManager();

            foreach (var book in _books)
            {
                var dbBook = await BookInfoManager.Get(book.FilePath);

                // A book with no stored record is skipped, and no event is raised for it.
                if (dbBook != null)
                {
                    // The same selection replaces each book's categories, so any category left
                    // unticked is removed from every selected book. Each book gets subsets of its
                    // own, since a stored subset is one book's link.
                    dbBook.Categories = selected.Select(cat => new CategorySubset { Id = cat.Id, Kind = cat.Kind }).ToArray();

                    await BookInfoManager.Update(dbBook);
                    Nornelin.Events.EventManager.Current.ActivateCategoriesAssigned(dbBook.UID);
                    dbBook = null;
                }
            }
            // These reloads run once, after every book has been updated.
            await DataModel.BookShelfDataSource.RelodRecentItems();
            DataModel.LibraryDataSource2.ReLoadGroups();

            Nornelin.Events.EventManager.Current.ActivateLibraryReloadingNeeded();
        }
    }

}
