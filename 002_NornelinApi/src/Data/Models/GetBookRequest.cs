/*
 * Fetches one book by id; nullable flags choose whether deleted books are skipped and whether
 * extras are included.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class GetBookRequest : ApiRequestBase
    {
        public Guid BookId { get; set; }

        public bool? SkipDeleted { get; set; }
        public bool? IncludeBookmarks { get; set; }
        public bool? IncludePosition { get; set; }
    }
}
