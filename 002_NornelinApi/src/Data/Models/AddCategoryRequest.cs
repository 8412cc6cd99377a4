/*
 * Request to add a category, stamped with the client's local modification time.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class AddCategoryRequest : CategoryRequestBase
    {
        public DateTimeOffset LocalModifiedUtc { get; set; }
    }
}
