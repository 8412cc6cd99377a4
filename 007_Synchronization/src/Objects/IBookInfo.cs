/*
 * Describes the local record of one book: its file location, metadata, ratings, reading position
 * and flags. SynchronizationEnabled is the flag SyncManager sets before a sync. SCategories links
 * the book to category entries.
 */
using System;

namespace Synchronization.Objects
{
    public interface IBookInfo
    {
        string FilePath { get; set; }
        string Title { get; set; }
        string Author { get; set; }
        string Build { get; set; }
        string Description { get; set; }
        string UID { get; set; }
        string Version { get; set; }
        int CommonRating { get; set; }
        int CommonRatingsNumber { get; set; }
        int CurrentPageStartsAt { get; set; }
        int CustomRating { get; set; }
        int CustomRatingsNumber { get; set; }
        DateTime LastOpened { get; set; }
        int TotalWords { get; set; }
        int UserRating { get; set; }
        bool IsLocal { get; set; }
        bool SynchronizationEnabled { get; set; }
        /// <summary>
        /// Each entry pairs a category Id with an SKind value.
        /// </summary>
        ICategorySubset[] SCategories { get; set; }
        bool IsNew { get; set; }
    }
}
