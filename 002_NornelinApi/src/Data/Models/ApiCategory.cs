/*
 * Server record of a category: display name, creation and modification times, an optional local
 * modification time, a deletion flag and a Guid version.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class ApiCategory
    {
        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        public DateTimeOffset CreatedUtc { get; set; }

        public DateTimeOffset ModifiedUtc { get; set; }

        public DateTimeOffset? LocalModifiedUtc { get; set; }

        public bool IsDeleted { get; set; }

        public Guid Version { get; set; }
    }
}
