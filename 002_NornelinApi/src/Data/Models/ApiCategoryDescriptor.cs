/*
 * Links a book to a category by type and an optional id.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class ApiCategoryDescriptor
    {
        public ApiCategoryType Type { get; set; }

        public Guid? Id { get; set; }
    }
}
