using System;
using Nornelin.Api.Client.Synchorinization;

namespace Synchronization.Objects
{
    /// <summary>
    /// A bookmark or note of a synchronized book.
    /// </summary>
    public class SyncBookmark : ILocalBookmark
    {
        public Guid Id { get; set; }
        public int Type { get; set; }
        public long Position { get; set; }
        public long? SelectionStart { get; set; }
        public long? SelectionEnd { get; set; }
        public string Color { get; set; }
        public string Note { get; set; }
        public string Content { get; set; }
        public bool IsDirty { get; set; }
        public bool IsDeleted { get; set; }
        public DateTimeOffset? LocalModifiedUtc { get; set; }
        public Guid? Version { get; set; }
        public DateTimeOffset? CreatedUtc { get; set; }
        public DateTimeOffset? ModifiedUtc { get; set; }
    }

    /// <summary>
    /// The kinds of bookmark that are synchronized. The values are those the local bookmark store
    /// keeps (Bookmark = 2, Highlight = 3), since they are passed to it as they are; a note is a
    /// highlight with a note.
    /// </summary>
    public enum BookmarkType
    {
        Bookmark = 2,
        Note = 3
    }
}
