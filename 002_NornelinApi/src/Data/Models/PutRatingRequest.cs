/*
 * Submits a rating for a book named by an optional id, author and title, with optional text and a
 * source URL.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class PutRatingRequest : ApiRequestBase
    {
        public Guid? BookId { get; set; }

        public string Author { get; set; }

        public string Title { get; set; }

        public double? Value { get; set; }

        public string Text { get; set; }

        public string SourceUrl { get; set; }
    }
}
