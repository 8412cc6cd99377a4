/*
 * Deletes a book by id, sending the client's local version.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class DeleteBookRequest : ApiRequestBase
    {
        public Guid BookId { get; set; }

        public LocalVersion Version { get; set; }
    }
}
