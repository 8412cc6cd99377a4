/*
 * Requests deletion of bookmarks, each sent with its local version, and of a book's position.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public sealed class DeleteAdditionRequest : ApiRequestBase
    {
        public IReadOnlyCollection<LocalDescriptor> Bookmarks { get; set; }

        public Guid? BookId { get; set; }

        public LocalVersion Position { get; set; }
    }
}
