/*
 * Asks for ratings of a book identified by an optional id, title and author, with flags that
 * select the average, the My rating and others' ratings.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class GetRatingRequest : ApiRequestBase
    {
        public Guid? BookId { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public bool? IncludeAverage { get; set; }

        public bool? IncludeMy { get; set; }

        public bool? IncludeOthers { get; set; }
    }
}
