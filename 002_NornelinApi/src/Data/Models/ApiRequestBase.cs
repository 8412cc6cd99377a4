/*
 * Base for the request types, carrying the API version string.
 */
namespace Nornelin.Api.Data.Models
{
    public abstract class ApiRequestBase
    {
        public string ApiVersion { get; set; }
    }

}
