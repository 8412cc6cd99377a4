/*
 * Client-side bookmark data that mirrors ApiBookmark's content fields, but carries a LocalVersion
 * in place of timestamps and a Guid version.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class BookmarkEditor
    {
        public Guid Id { get; set; }

        public int Type { get; set; }

        public long Position { get; set; }

        public long? SelectionStart { get; set; }

        public long? SelectionEnd { get; set; }

        public string Color { get; set; }

        public string Note { get; set; }

        public string Content { get; set; }

        public LocalVersion Version { get; set; }
    }
}
