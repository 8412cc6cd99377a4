/*
 * One page of books, plus a HasMore flag, an optional TotalCount and an optional LastModifiedUtc.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public class QueryBookResponse : ApiResponseBase
    {
        public IReadOnlyCollection<ApiBook> Books { get; set; }
        public DateTimeOffset? LastModifiedUtc { get; set; }
        public int? TotalCount { get; set; }
        public bool HasMore { get; set; }
    }
}
