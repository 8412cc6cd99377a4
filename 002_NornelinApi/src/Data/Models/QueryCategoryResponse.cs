/*
 * Matching categories plus an optional LastModifiedUtc stamp.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public class QueryCategoryResponse : ApiResponseBase
    {
        public DateTimeOffset? LastModifiedUtc { get; set; }

        public IReadOnlyCollection<ApiCategory> Categories { get; set; }
    }
}
