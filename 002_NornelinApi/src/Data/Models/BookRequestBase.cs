/*
 * Book fields shared by the add and edit requests: id, title, author, last-opened time, category
 * links and the synchronization flag.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public abstract class BookRequestBase : ApiRequestBase
    {
        public Guid BookId { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public DateTimeOffset? OpenedUtc { get; set; }

        public IReadOnlyCollection<CategoryDescriptorEditor> Categories { get; set; }

        public bool SynchronizationEnabled { get; set; }
    }
}
