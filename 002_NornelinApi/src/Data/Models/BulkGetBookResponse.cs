/*
 * Books returned for a bulk fetch by id.
 */
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public class BulkGetBookResponse : ApiResponseBase
    {
        public IReadOnlyCollection<ApiBook> Books { get; set; }
    }
}
