/*
 * Builds the fixed list of eight sorting and grouping choices. Each entry pairs a SortingOptions
 * id with a display name looked up from the localized resources, and the list keeps the order in
 * which the entries are added.
 */
using System.Collections.Generic;
using Nornelin.Localization;

namespace Nornelin.DataModel.Objects
{
    public class SortingOptionsCollection : List<SortingOption>
    {
        public SortingOptionsCollection()
        {
            // The names are looked up once, during construction, so an instance keeps the strings
            // returned at that time, and a new collection is needed to pick up a language change.
            // Because it is a List, it can still be edited after it is built.
            AddRange(new[]
                         {

                         new SortingOption {Id = SortingOptions.SortAlphabetically_A_Z,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_Sort_AZ")},
                         new SortingOption {Id = SortingOptions.SortAlphabetically_Z_A,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_Sort_ZA")},
                         new SortingOption {Id = SortingOptions.SortByLastOpened_RecentFirst,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_Sort_Recent")},
                         new SortingOption {Id = SortingOptions.GroupByAuthor,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_GroupAuthor")},
                         new SortingOption {Id = SortingOptions.GroupByTitleFirst,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_GroupFirstLetter")},
                         new SortingOption {Id = SortingOptions.GroupByGenre,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_GroupGenre")},
                         new SortingOption {Id = SortingOptions.GroupByCategory,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_GroupCategory")},
                         new SortingOption {Id = SortingOptions.ShowNewOnly,DisplayName = AppResourceManager.Current.GetString("SortingOptionsCollection_New")}

                         });
        }
    }
}
