/*
 * One validation failure: the affected field names and a message.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class ApiValidationError
    {
        public string FieldNames { get; set; }
        public string ErrorMessage { get; set; }
    }
}
