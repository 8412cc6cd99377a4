/*
 * Response that wraps account details in the shared envelope of success flag and errors.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class AccountInfoResponse : ApiResponseBase
    {
        public ApiAccountInfo AccountInfo { get; set; }
    }
}
