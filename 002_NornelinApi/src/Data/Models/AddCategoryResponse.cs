/*
 * Result of adding a category: a nullable error type plus the server's version stamp.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class AddCategoryResponse : ApiResponseBase
    {
        public AddingCategoryErrorType? ErrorType { get; set; }
        public ServerVersion Version { get; set; }
    }
}
