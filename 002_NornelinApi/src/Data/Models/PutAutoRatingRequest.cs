/*
 * Submits a rating value for a book named by an optional id, author and title, along with the
 * sending device.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class PutAutoRatingRequest : ApiRequestBase
    {
        public Guid? BookId { get; set; }

        public string Author { get; set; }

        public string Title { get; set; }

        public double? Value { get; set; }

        public ApiDevice Device { get; set; }
    }
}
