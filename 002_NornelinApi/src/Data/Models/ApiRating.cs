/*
 * Server record of a rating: a double score, optional text, a deletion flag, timestamps and a Guid
 * version.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class ApiRating
    {
        public double Value { get; set; }

        public string Text { get; set; }

        public bool IsDeleted { get; set; }

        public DateTimeOffset CreatedUtc { get; set; }

        public DateTimeOffset ModifiedUtc { get; set; }

        public DateTimeOffset? LocalModifiedUtc { get; set; }

        public Guid Version { get; set; }
    }
}
