/*
 * Result of deleting a book: a nullable error type and the resulting server version.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class DeleteBookResponse : ApiResponseBase
    {
        public DeletingBookErrorType? ErrorType { get; set; }
        public ServerVersion Version { get; set; }
    }
}
