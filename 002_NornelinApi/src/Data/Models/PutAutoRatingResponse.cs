/*
 * Adds nothing to the base, so only the success flag, the errors and the version come back.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class PutAutoRatingResponse : ApiResponseBase
    {
    }
}
