/*
 * Carries the single book returned for a get-by-id request.
 */
namespace Nornelin.Api.Data.Models
{
    public class GetBookResponse : ApiResponseBase
    {
        public ApiBook Book { get; set; }
    }
}
