/*
 * Lists categories, optionally only those modified since a given time and optionally skipping
 * deleted ones.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class QueryCategoryRequest : ApiRequestBase
    {
        public DateTimeOffset? ModifiedSinceUtc { get; set; }

        public bool? SkipDeleted { get; set; }
    }
}
