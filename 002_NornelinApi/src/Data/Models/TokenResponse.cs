/*
 * Carries the issued token string alongside the base response fields.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class TokenResponse : ApiResponseBase
    {
        public string Token { get; set; }
    }
}
