/*
 * Result of deleting a category: a nullable error type and the resulting server version.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class DeleteCategoryResponse : ApiResponseBase
    {
        public DeletingCategoryErrorType? ErrorType { get; set; }
        public ServerVersion Version { get; set; }
    }
}
