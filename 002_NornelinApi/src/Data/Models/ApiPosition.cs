/*
 * Server record of a position in a book: a long value plus a deletion flag, timestamps and a Guid
 * version.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class ApiPosition
    {
        public long Value { get; set; }

        public bool IsDeleted { get; set; }

        public DateTimeOffset CreatedUtc { get; set; }

        public DateTimeOffset ModifiedUtc { get; set; }

        public DateTimeOffset? LocalModifiedUtc { get; set; }

        public Guid Version { get; set; }
    }
}
