/*
 * Deletes a category by id, sending the client's local version.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class DeleteCategoryRequest : ApiRequestBase
    {
        public Guid Id { get; set; }

        public LocalVersion Version { get; set; }
    }
}
