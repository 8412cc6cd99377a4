/*
 * Result of editing a category: a nullable error type and the new server version.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class EditCategoryResponse : ApiResponseBase
    {
        public EditingCategoryErrorType? ErrorType { get; set; }
        public ServerVersion Version { get; set; }
    }
}
