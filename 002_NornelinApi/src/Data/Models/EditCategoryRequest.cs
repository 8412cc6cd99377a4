/*
 * Edits a category's display name, tagged with the client's local version.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class EditCategoryRequest : CategoryRequestBase
    {
        public LocalVersion Version { get; set; }
    }
}
