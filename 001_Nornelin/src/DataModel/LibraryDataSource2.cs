/*
 * Builds sorted and grouped views of the book library from the full list that
 * BookInfoManager.GetList returns, plus a title and author search over those books. One shared
 * static instance holds a cached collection per view. Each public static property loads its view
 * on first access by running an async loader synchronously, then returns the cached collection
 * until ReLoadGroups clears it. Each loader calls a builder that reads every book and packs book
 * covers into LibraryGroup objects. Genre and category lists hold placeholder groups only;
 * GetOneGenreGroup and GetOneCategoryGroup fill a single group with its books, and setting Filter
 * rebuilds the search view from the A–Z view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Nornelin.Categories;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.DataModel.Objects;
using Nornelin.Localization;
using Reader.Shared.Utilities;
using Reader.Shared;
using System.IO;

namespace Nornelin.DataModel
{
    public class LibraryDataSource2
    {
        /// <summary>
        /// Every static member reads and writes this one instance, so all callers share one set of
        /// cached views.
        /// </summary>
        private static LibraryDataSource2 current = new LibraryDataSource2();
        /// <summary>
        /// Each cache is null until its property first loads it, and ReLoadGroups sets it back to
        /// null; genreGroups and _categories are also replaced by the single-group results of
        /// GetOneGenreGroup and GetOneCategoryGroup.
        /// </summary>
        private ObservableCollection<LibraryGroup> genreGroups;
        private List<LibraryGroup> _categories;
        private ObservableCollection<LibraryGroup> authorGroups;
        private ObservableCollection<LibraryGroup> newGroups;
        private ObservableCollection<LibraryGroup> lastOpenedAscGroups;
        private ObservableCollection<LibraryGroup> lastOpenedDscGroups;
        private ObservableCollection<LibraryGroup> zaGroups;
        private ObservableCollection<LibraryGroup> azGroups;
        private ObservableCollection<LibraryGroup> alphabetGroups;
        /// <summary>
        /// This collection is created once and never set to null: ReladFAZGroups clears and refills
        /// this same instance, so anything holding a reference to it sees the new search results.
        /// </summary>
        private ObservableCollection<LibraryGroup> fazGroups = new ObservableCollection<LibraryGroup>();

        public LibraryDataSource2()
        {
        }

        #region genre

        /// <summary>
        /// Clears every cached view, the categories included, so the next property access reloads
        /// it from storage. The search results are not reset here; they depend on AZGroups and are
        /// rebuilt on the next Filter assignment.
        /// </summary>
        public static void ReLoadGroups()
        {
            current.authorGroups = null;
            current.alphabetGroups = null;
            current.lastOpenedAscGroups = null;
            current.lastOpenedDscGroups = null;
            current.azGroups = null;
            current.zaGroups = null;
            current.newGroups = null;
            current.genreGroups = null;
            current._categories = null;
        }

        public static ObservableCollection<LibraryGroup> GenreGroups
        {
            get
            {
                // RunSync blocks the caller until the loader finishes; the loader stores its
                // result in genreGroups, which is then returned.
                if (current.genreGroups == null) AsyncUtilities.RunSync(() => current.LoadGenreGroupsAsync());
                return current.genreGroups;
            }
        }

        /// <summary>
        /// This always rebuilds the genre list and replaces the cache, even when GenreGroups has
        /// already loaded it.
        /// </summary>
        public static async Task<ObservableCollection<LibraryGroup>> GetAllGenreGroups()
        {
            return await current.LoadGenreGroupsAsync();
        }

        public static async Task<ObservableCollection<LibraryGroup>> GetOneGenreGroup(string genre)
        {
            return await current.GetOneGenreGroupAsync(genre);
        }

        private async Task<ObservableCollection<LibraryGroup>> GetOneGenreGroupAsync(string genre)
        {

            // The genre cache is overwritten with a collection holding only the requested genre's
            // group, so GenreGroups returns that single group until ReLoadGroups or a full genre
            // load runs again.
            genreGroups = new ObservableCollection<LibraryGroup>();
            List<LibraryGroup> result = await GetGenreGroup(genre);
            foreach (var item in result)
                genreGroups.Add(item);

            return genreGroups;

        }

        private bool GenreMatch(BookInfo book, string genre)
        {
            var isFb2 = IsFb2(book.FilePath);
            // For an .fb2 file the stored genre name is first mapped through AppResourceManager;
            // when that gives null or empty, the raw name is compared instead. Comparison ignores
            // case, so it matches titles built by GetGenreGroups. A book with null Genres, which
            // GetGenreGroups skips, matches no genre.
            if (book.Genres != null && book.Genres.Where(item => (isFb2 && !string.IsNullOrEmpty(AppResourceManager.Current.GetGenre(item.Name))) ? AppResourceManager.Current.GetGenre(item.Name).Equals(genre, StringComparison.OrdinalIgnoreCase) : item.Name.Equals(genre, StringComparison.OrdinalIgnoreCase)).Count() > 0) return true;

            return false;
        }

        /// <summary>
        /// Returns a list with exactly one group, titled with genre as passed, holding a cover for
        /// each book that GenreMatch accepts, ordered by trimmed title; a genre that no book has
        /// yields one empty group.
        /// </summary>
        private async Task<List<LibraryGroup>> GetGenreGroup(string genre)
        {
            
            var result = new List<LibraryGroup>();

            var g = genre;
            // The whole book list is fetched again on every call; none of the builders in this
            // class share a fetched list.
            var b = await new BookInfoManager().GetList();
            var group = new LibraryGroup { Title = g };

            foreach (var book in b.Where(item => GenreMatch(item, g)).OrderBy(item => item.Title.Trim()))
                group.Items.Add(book.ToBookCover());
            result.Add(group);

            return result;

        }

        private async Task<ObservableCollection<LibraryGroup>> LoadGenreGroupsAsync()
        {

            // The field is replaced before the await, so it is non-null while the load runs and a
            // nested getter call will not start a second load.
            genreGroups = new ObservableCollection<LibraryGroup>();
            List<LibraryGroup> result = await GetGenreGroups();
            foreach (var item in result)
                genreGroups.Add(item);

            return genreGroups;

        }

        /// <summary>
        /// The extension is lowercased before comparing, so "Book.FB2" counts as .fb2; a path
        /// without an extension gives an empty string and does not match.
        /// </summary>
        private bool IsFb2(string filePath)
        {
            return Path.GetExtension(filePath).ToLower().Equals(".fb2");
        }

        /// <summary>
        /// Returns one display name per stored genre. For .fb2 books this is the AppResourceManager
        /// genre name, falling back to the stored name when that is null or empty; other books keep
        /// the stored names. Genres must be non-null, since Select is called on it directly.
        /// </summary>
        private IEnumerable<string> GetTranslatedGenres(BookInfo book)
        {
            if (IsFb2(book.FilePath))
            {
                return book.Genres.Select(genre =>
                                    new { genre = genre, translatedGenre = AppResourceManager.Current.GetGenre(genre.Name) })
                                    .Select(a => string.IsNullOrEmpty(a.translatedGenre) ? a.genre.Name : a.translatedGenre)
                                    .ToArray();
            }
            return book.Genres.Select(item => item.Name)
                                        .ToArray();
        }

        /// <summary>
        /// Produces one placeholder group per distinct genre name, compared without regard to case.
        /// Each group has a title and one null item instead of covers; GetOneGenreGroup builds the
        /// filled group for a title.
        /// </summary>
        private async Task<List<LibraryGroup>> GetGenreGroups()
        {
            
            var result = new List<LibraryGroup>();
            var b = await new BookInfoManager().GetList();
            var genres = new List<string>();
            foreach (var book in b)
            {
                // Books with a null or empty genre array are skipped here, which also keeps
                // GetTranslatedGenres from running on a null array.
                if (book.Genres == null || book.Genres.Length == 0) continue;

                genres.AddRange(GetTranslatedGenres(book));
            }

            // Sorting before GroupBy makes the groups come out in the order their first name
            // appears in sorted order. The key is lowercased, so "Fantasy" and "fantasy" form one
            // group whose title comes from the key "fantasy" passed through ToUpperFirstCharacter.
            foreach (var gr in genres.OrderBy(item => item).GroupBy(item => item.ToLower()).Select(gr => new { GroupName = gr.Key, gr }))
            {
                var group = new LibraryGroup();
                group.Title = StringExtensions.ToUpperFirstCharacter(gr.GroupName);
                // A single null entry stands in for the books, so code reading Items must allow
                // for a null item.
                group.Items.Add(null);

                result.Add(group);
            }

            return result;

        }

        #endregion

        #region categories

        public static List<LibraryGroup> Categories
        {
            get
            {
                // GetOneCategoryGroup also writes _categories, so after it runs this can return a
                // single filled group instead of the full placeholder list.
                if (current._categories == null) AsyncUtilities.RunSync(() => current.LoadCategoriesAsync());
                return current._categories;
            }
        }

        /// <summary>
        /// This rebuilds the category placeholders on every call and replaces the cache.
        /// </summary>
        public static async Task<List<LibraryGroup>> GetAllCategoryGroups()
        {
            return await current.LoadCategoriesAsync();
        }

        public static async Task<List<LibraryGroup>> GetOneCategoryGroup(Category category)
        {
            return await current.GetOneCategoryGroupAsync(category);
        }

        private async Task<List<LibraryGroup>> GetOneCategoryGroupAsync(Category category)
        {

            // The category cache is replaced by a list holding only the requested category's
            // group, and Categories returns it until the cache is reset or fully reloaded.
            _categories = new List<LibraryGroup>();
            List<LibraryGroup> result = await GetCategoryGroup(category);
            foreach (var item in result)
                _categories.Add(item);

            return _categories;

        }

        /// <summary>
        /// Returns one group titled with the category name, holding covers of the books
        /// CategoryMatch accepts, ordered by trimmed title; each book's Categories must be
        /// non-null.
        /// </summary>
        private async Task<List<LibraryGroup>> GetCategoryGroup(Category category)
        {

            var result = new List<LibraryGroup>();
            var b = await new BookInfoManager().GetList();
            var group = new LibraryGroup { Title = category.Name.ToUpperFirstCharacter() };

            foreach (var book in b.Where(item => CategoryMatch(item, category)).OrderBy(item => item.Title.Trim()))
                group.Items.Add(book.ToBookCover());
            result.Add(group);

            return result;
            
        }

        private bool CategoryMatch(BookInfo book, Category category)
            {
                // User-created categories match by Id, so each is its own group; a built-in
                // category matches by Kind, so all books of that kind share its group.
                return book.Categories.Where(item => (item.Id.Equals(category.Id) && item.Kind == CategoryKind.UserCreated) || ((item.Kind.Equals(category.Kind) && item.Kind != CategoryKind.UserCreated))).Any();
            }

        private async Task<List<LibraryGroup>> LoadCategoriesAsync()
        {

            _categories = new List<LibraryGroup>();
            List<LibraryGroup> result = await GetCategoryGroups();
            foreach (var item in result)
                _categories.Add(item);
            return _categories;

        }

        /// <summary>
        /// Builds one placeholder group per category from GetTranslatedCategories, sorted by name.
        /// State keeps the Category object that GetOneCategoryGroup takes, and Items holds one null
        /// entry. There is no await here, so the method completes synchronously.
        /// </summary>
        private async Task<List<LibraryGroup>> GetCategoryGroups()
        {

            var result = new List<LibraryGroup>();

            foreach(var c in GetTranslatedCategories().OrderBy(item => item.Name).Select(item => new {GroupName = item.Name, State = item}).ToArray())
            {
                var group = new LibraryGroup();
                group.Title = c.GroupName.ToUpperFirstCharacter();
                group.State = c.State;
                group.Items.Add(null);

                result.Add(group);
            }
            
            return result;

        }

        private IEnumerable<Category> GetTranslatedCategories()
        {
            // Blocks on the categories manager from inside the async caller until the full
            // category list is available.
            return AsyncUtilities.RunSync(() => new SystemCategoriesManager().GetListWithSystemCategories());
        }

        #endregion

        #region author

        public static ObservableCollection<LibraryGroup> AuthorGroups
        {
            get
            {
                // Blocks until LoadByAuthor has built and assigned the author groups.
                if (current.authorGroups == null) AsyncUtilities.RunSync(() => current.LoadByAuthor());
                return current.authorGroups;
            }
        }

        /// <summary>
        /// Unlike most loaders here, authorGroups is assigned only after the groups are built, so
        /// it stays null while the load is running.
        /// </summary>
        private async Task LoadByAuthor()
        {
            var result = await GetAuthorGroups();
            current.authorGroups = new ObservableCollection<LibraryGroup>();
            foreach (var item in result)
                authorGroups.Add(item);
        }

        /// <summary>
        /// Splits on single spaces and drops the empty pieces, which collapses runs of spaces: "
        /// Leo   Tolstoy " becomes "Leo Tolstoy". Tabs and other whitespace are left in place.
        /// </summary>
        private string TrimAuthor(string author)
        {
            return string.Join(" ", author.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries))
                .Trim();
        }

        private async Task<List<LibraryGroup>> GetAuthorGroups()
        {
            var result = new List<LibraryGroup>();
            var b = await new BookInfoManager().GetList();
            // Books are sorted by trimmed author before grouping on the collapsed name, so groups
            // appear in author order, and "A  B" and "A B" share one group. Author must be
            // non-null.
            foreach (var gr in b.OrderBy(item => item.Author.Trim()).GroupBy(sh).Select(gr => new { GroupName = gr.Key, Items = gr }))
            {
                var group = new LibraryGroup();
                group.Title = gr.GroupName.ToString();
                // Within an author, books sort by untrimmed title, unlike the trimmed-title
                // ordering of the other views.
                foreach (var item in gr.Items.OrderBy(book => book.Title))
                    group.Items.Add(item.ToBookCover());
                result.Add(group);
            }
            return result;
        }

        /// <summary>
        /// This is the key selector for GetAuthorGroups: the book's author passed through
        /// TrimAuthor.
        /// </summary>
        private string sh(BookInfo item)
        {
            return TrimAuthor(item.Author);
        }

        #endregion

        #region new

        public static ObservableCollection<LibraryGroup> NewGroups
        {
            get
            {
                if (current.newGroups == null) AsyncUtilities.RunSync(() => current.LoadNewGroupsAsync());
                return current.newGroups;
            }
        }

        private async Task LoadNewGroupsAsync()
        {
            current.newGroups = new ObservableCollection<LibraryGroup>();
            var result = await GetNewGroups();
            foreach (var item in result)
                newGroups.Add(item);
        }

        /// <summary>
        /// Builds one group containing only the books flagged IsNew, ordered by trimmed title; when
        /// no book is new, the group is empty but still returned.
        /// </summary>
        private async Task<List<LibraryGroup>> GetNewGroups()
        {
            var result = new List<LibraryGroup>();
            var b = await new BookInfoManager().GetList();
            var group = new LibraryGroup();
            group.Title = AppResourceManager.Current.GetString("LibraryDataSource_New");
            foreach (var item in b.Where(item => item.IsNew).OrderBy(item => item.Title.Trim()))
                group.Items.Add(item.ToBookCover());
            result.Add(group);
            return result;
        }

        #endregion

        #region last opened

        public static ObservableCollection<LibraryGroup> LastOpenedAscGroups
        {
            get
            {
                // The ascending and descending views are cached separately, so each one loads on
                // its own first access.
                if (current.lastOpenedAscGroups == null)
                    AsyncUtilities.RunSync(() => current.LoadLastOpenedGroupsAsync(false));
                return current.lastOpenedAscGroups;
            }
        }

        public static ObservableCollection<LibraryGroup> LastOpenedDscGroups
        {
            get
            {
                if (current.lastOpenedDscGroups == null)
                    AsyncUtilities.RunSync(() => current.LoadLastOpenedGroupsAsync(true));
                return current.lastOpenedDscGroups;
            }
        }

        /// <summary>
        /// desc picks which of the two caches is created and filled; the other cache is left
        /// unchanged.
        /// </summary>
        private async Task LoadLastOpenedGroupsAsync(bool desc)
        {
            if (!desc)
                current.lastOpenedAscGroups = new ObservableCollection<LibraryGroup>();
            else
                current.lastOpenedDscGroups = new ObservableCollection<LibraryGroup>();

            var result = await GetLastOpenedGroups(desc);
            foreach (var item in result)
            {
                if (!desc)
                    lastOpenedAscGroups.Add(item);
                else
                    lastOpenedDscGroups.Add(item);
            }
        }

        /// <summary>
        /// Books not flagged new come first and new ones after, with each part sorted by LastOpened
        /// in the chosen direction. With LastOpened values A=1 and B=5 (not new) and C=2 (new),
        /// ascending gives A, B, C and descending gives B, A, C.
        /// </summary>
        private async Task<List<LibraryGroup>> GetLastOpenedGroups(bool desc)
        {

            var result = new List<LibraryGroup>();
            var b = await new BookInfoManager().GetList();
            List<BookInfo> b1;
            if (!desc)
            {
                var first = b.Where(s => !s.IsNew).OrderBy(s => s.LastOpened);
                var last = b.Where(s => s.IsNew).OrderBy(s => s.LastOpened);
                b1 = new List<BookInfo>(first);
                b1.AddRange(last);
            }
            else
            {
                var first = b.Where(s => !s.IsNew).OrderByDescending(s => s.LastOpened);
                var last = b.Where(s => s.IsNew).OrderByDescending(s => s.LastOpened);
                b1 = new List<BookInfo>(first);
                b1.AddRange(last);
            }

            var group = new LibraryGroup();
            // The descending view takes a localized title, while the ascending one uses fixed
            // English text.
            group.Title = desc ? AppResourceManager.Current.GetString("LibraryDataSource_Recent") : "Last opened (old first)";
            foreach (var item in b1)
                group.Items.Add(item.ToBookCover());
            result.Add(group);
            return result;

        }

        #endregion

        #region za

        public static ObservableCollection<LibraryGroup> ZAGroups
        {
            get
            {
                if (current.zaGroups == null) AsyncUtilities.RunSync(() => current.LoadZAGroupsAsync());
                return current.zaGroups;
            }
        }

        private async Task LoadZAGroupsAsync()
        {
            current.zaGroups = new ObservableCollection<LibraryGroup>();
            var result = await GetZAGroups();
            foreach (var item in result)
                zaGroups.Add(item);
        }

        /// <summary>
        /// Builds the same single group as the A–Z view, but in descending trimmed-title order.
        /// </summary>
        private async Task<List<LibraryGroup>> GetZAGroups()
        {
            var result = new List<LibraryGroup>();
            var b = await new BookInfoManager().GetList();
            var group = new LibraryGroup();
            group.Title = AppResourceManager.Current.GetString("LibraryDataSource_ZA");
            foreach (var item in b.OrderByDescending(item => item.Title.Trim()))
                group.Items.Add(item.ToBookCover());
            result.Add(group);
            return result;
        }

        #endregion

        #region filter

        private static string filter = "";
        /// <summary>
        /// Assigning Filter, even the same value again, rebuilds the search results at once;
        /// reading it filters nothing.
        /// </summary>
        public static string Filter
        {
            get { return filter; }
            set { filter = value; ReladFAZGroups(); }
        }

        public static ObservableCollection<LibraryGroup> FAZGroups
        {
            get
            {
                if (current.fazGroups == null) ReladFAZGroups();
                    
                return current.fazGroups;
            }
        }

        /// <summary>
        /// Clears fazGroups and adds one header group whose title quotes the filter. It then adds
        /// every cover from the A–Z view whose title or author contains the filter, ignoring case.
        /// An empty filter matches every book, because every string contains the empty string.
        /// </summary>
        private static void ReladFAZGroups()
        {
            current.fazGroups.Clear();

            current.fazGroups.Add(new LibraryGroup()
            {
                Title = AppResourceManager.Current.GetString("LibraryDataSource_SearchResults") + ": \"" + Filter + "\""
            });
            // Reading AZGroups loads the A–Z view if it is not cached, and index 0 is that view's
            // only group. Filter and each cover's title and author must be non-null, since ToLower
            // is called on each.
            foreach (var item in AZGroups[0].Items.Where(item => item.Title.ToLower().Contains(Filter.ToLower()) || item.Author.ToLower().Contains(Filter.ToLower())))
            {
                current.fazGroups[0].Items.Add(item);
            }
        }

        #endregion

        #region az

        public static ObservableCollection<LibraryGroup> AZGroups
        {
            get
            {
                // The search view depends on this view, because ReladFAZGroups reads its first
                // group.
                if (current.azGroups == null) AsyncUtilities.RunSync(() => current.LoadAZGroupsAsync());
                return current.azGroups;
            }
        }

        private async Task LoadAZGroupsAsync()
        {
            // azGroups is set before the await, so it is non-null during loading.
            current.azGroups = new ObservableCollection<LibraryGroup>();
            var result = await GetAZGroups();
            foreach (var item in result)
                azGroups.Add(item);
        }

        private async Task<List<LibraryGroup>> GetAZGroups()
        {
            var result = new List<LibraryGroup>();
            var b = await new BookInfoManager().GetList();
            var group = new LibraryGroup();
            group.Title = AppResourceManager.Current.GetString("LibraryDataSource_AZ");
            foreach (var item in b.OrderBy(item => item.Title.Trim()))
                group.Items.Add(item.ToBookCover());
            result.Add(group);
            return result;
        }

        #endregion

        #region alphabet

        /// <summary>
        /// Like LoadByAuthor, this assigns the cache only after grouping is done.
        /// </summary>
        private async Task LoadByAlphabet()
        {
            List<LibraryGroup> result = await GetAlphabetGroups();
            current.alphabetGroups = new ObservableCollection<LibraryGroup>();
            foreach (var item in result)
                alphabetGroups.Add(item);
        }

        /// <summary>
        /// Static-method form of AlphabetGroups, with the same lazy load on first use.
        /// </summary>
        public static ObservableCollection<LibraryGroup> GetAlphabetGroupsSt()
        {
            return AlphabetGroups;
        }

        public static ObservableCollection<LibraryGroup> AlphabetGroups
        {
            get
            {
                if (current.alphabetGroups == null) AsyncUtilities.RunSync(() => current.LoadByAlphabet());
                return current.alphabetGroups;
            }
        }

        /// <summary>
        /// Books are ordered by untrimmed title before grouping, so both the groups and the covers
        /// inside each follow that order; the groups are not sorted again by their key character.
        /// </summary>
        private async Task<List<LibraryGroup>> GetAlphabetGroups()
        {
            var result = new List<LibraryGroup>();
            var b = await new BookInfoManager().GetList();
            // Groups key on the first character of the trimmed, uppercased title, so "apple" and
            // "Apple" share group "A". An empty or all-space title has no first character and
            // goes to group " ".
            foreach (var gr in b.OrderBy(item => item.Title).GroupBy(item => item.Title.Trim().ToUpper().DefaultIfEmpty(' ').First()).Select(gr => new { GroupName = gr.Key, Items = gr }))
            {
                var group = new LibraryGroup();
                // The group title is the key character turned into a one-character string.
                group.Title = gr.GroupName.ToString();
                foreach (var item in gr.Items)
                    group.Items.Add(item.ToBookCover());
                result.Add(group);
            }
            return result;
        }

        #endregion
    }
}
