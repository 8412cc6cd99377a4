/*
 * Fetches several books by id; the nullable flags cover skipping deleted books and including
 * bookmarks and position.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public class BulkGetBookRequest : ApiRequestBase
    {
        public List<Guid> BookIds { get; set; }

        public bool? SkipDeleted { get; set; }
        public bool? IncludeBookmarks { get; set; }
        public bool? IncludePosition { get; set; }
    }
}
