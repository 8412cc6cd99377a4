/*
 * Result of adding a book: a nullable error type, a download URL, server versions for the book,
 * its bookmarks, position and rating, and the account's book counts.
 */
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public sealed class AddBookResponse : ApiResponseBase
    {
        public string DownloadUrl { get; set; }

        public AddingBookErrorType? ErrorType { get; set; }

        /// <summary>
        /// Each submitted bookmark comes back as its id paired with a server modification time and
        /// Guid version.
        /// </summary>
        public IReadOnlyCollection<ServerDescriptor> Bookmarks { get; set; }

        public ServerVersion Position { get; set; }

        public ServerVersion Rating { get; set; }

        public int BookCount { get; set; }

        public int MaxBookCount { get; set; }

        public int MaxSynchronizableBookCount { get; set; }

        public ServerVersion Version { get; set; }
    }
}
