/*
 * Pages through books: Take and Skip bound the page, ModifiedSinceUtc limits results to later
 * changes, and the other nullable fields set the ordering and what each book includes.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class QueryBookRequest : ApiRequestBase
    {
        public int? Take { get; set; }
        public int? Skip { get; set; }
        public DateTimeOffset? ModifiedSinceUtc { get; set; }
        public BookOrderField? OrderField { get; set; }
        public OrderDirection? OrderDirection { get; set; }
        public bool? SkipDeleted { get; set; }
        public bool? IncludePosition { get; set; }
        public bool? IncludeBookmarks { get; set; }
    }
}
