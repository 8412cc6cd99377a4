/*
 * Describes one mark tied to a book file, with its position, content, note and color. It also
 * carries dirty, deleted, modified-time and version fields used for synchronization.
 */
using System;

namespace Synchronization.Objects
{
    public interface IBookMark
    {
        Guid Id { get; set; }
        string BookFilePath { get; set; }
        int AnchorIndex { get; set; }
        string Content { get; set; }
        string Note { get; set; }
        string Color { get; set; }
        int StartingWordIndex { get; set; }
        /// <summary>
        /// Plain int; BookMarkType names the values 1 to 3.
        /// </summary>
        int BookmarkType { get; set; }
        // Synchronization fields
        bool IsDirty { get; set; }
        bool IsDeleted { get; set; }
        DateTime LocalModified { get; set; }
        Guid? Version { get; set; }
        DateTimeOffset? Created { get; set; }
    }
}
