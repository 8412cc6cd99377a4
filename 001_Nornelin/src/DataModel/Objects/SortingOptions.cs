/*
 * Sort, group and filter choices numbered explicitly from 1 to 11. Because none of them is zero,
 * an uninitialized value matches no option.
 */
namespace Nornelin.DataModel.Objects
{
    public enum SortingOptions
    {
        SortAlphabetically_A_Z = 1,
        SortAlphabetically_Z_A = 2,
        SortByDate_NewFirst = 3,
        SortByDate_OldFirst = 4,
        SortByLastOpened_RecentFirst = 5,
        SortByLastOpened_OldFirst = 6,
        GroupByAuthor = 7,
        GroupByTitleFirst = 8,
        GroupByGenre = 9,
        ShowNewOnly = 10,
        GroupByCategory = 11,
    }
}
