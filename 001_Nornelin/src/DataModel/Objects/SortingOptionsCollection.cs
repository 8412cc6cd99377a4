using System.Collections.Generic;
using Nornelin.Localization;

namespace Nornelin.DataModel.Objects
{
    /// <summary>
    /// The library's choices in display order: three sorts (A-Z, Z-A, recent), then groupings by
    /// author, first letter, genre, category and new. Names are read from localized resources when
    /// the list is built, so an existing instance keeps the language that was active at
    /// construction.
    /// </summary>
    public class SortingOptionsCollection : List<SortingOption>
    {
        public SortingOptionsCollection()
        {
            AddRange(new[]
                         {

                         new SortingOption {Id = SortingOptionsId.TitleAscending,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_Sort_AZ")},
                         new SortingOption {Id = SortingOptionsId.TitleDecending,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_Sort_ZA")},
                         new SortingOption {Id = SortingOptionsId.RecentFirst,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_Sort_Recent")},
                         new SortingOption {Id = SortingOptionsId.ByAuthor,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_GroupAuthor")},
                         new SortingOption {Id = SortingOptionsId.Letter,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_GroupFirstLetter")},
                         new SortingOption {Id = SortingOptionsId.Genre,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_GroupGenre")},
                         new SortingOption {Id = SortingOptionsId.Category,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_GroupCategory")},
                         new SortingOption {Id = SortingOptionsId.New,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_New")}

                         });
        }
    }
}
