/*
 * Server-side versions for one book's bookmarks and position, keyed by the book id.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public sealed class AdditionDescriptor
    {
        public Guid BookId { get; set; }

        public IReadOnlyCollection<ServerDescriptor> Bookmarks { get; set; }

        public ServerVersion Position { get; set; }
    }
}
