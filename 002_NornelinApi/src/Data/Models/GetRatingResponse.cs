/*
 * Result of a rating lookup: a My rating, a collection of Others, and a nullable Average and
 * Count; each PublicRating holds an author, a double score, text and timestamps.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public class GetRatingResponse : ApiResponseBase
    {
        public PublicRating My { get; set; }

        public IReadOnlyCollection<PublicRating> Others { get; set; }

        public double? Average { get; set; }

        public int? Count { get; set; }
    }

    public class PublicRating
    {
        public string Author { get; set; }

        public double Value { get; set; }

        public string Text { get; set; }

        public DateTimeOffset CreatedUtc { get; set; }

        public DateTimeOffset ModifiedUtc { get; set; }
    }
}
