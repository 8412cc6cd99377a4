/*
 * Result of editing a book: a nullable error type, a download URL and the new server version.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class EditBookResponse : ApiResponseBase
    {
        public EditingBookErrorType? ErrorType { get; set; }

        public string DownloadUrl { get; set; }

        public ServerVersion Version { get; set; }
    }
}
