/*
 * Server record of one bookmark: its kind, a position with an optional selection range, color,
 * note and content, plus timestamps, a deletion flag and a Guid version.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class ApiBookmark
    {
        public Guid Id { get; set; }

        /// <summary>
        /// A plain int rather than an enum, so the meaning of each value is defined outside this
        /// type.
        /// </summary>
        public int Type { get; set; }

        public long Position { get; set; }

        public long? SelectionStart { get; set; }

        public long? SelectionEnd { get; set; }

        public string Color { get; set; }

        public string Note { get; set; }

        public string Content { get; set; }

        public DateTimeOffset CreatedUtc { get; set; }

        public DateTimeOffset ModifiedUtc { get; set; }

        public DateTimeOffset? LocalModifiedUtc { get; set; }

        public bool IsDeleted { get; set; }

        public Guid Version { get; set; }
    }
}
