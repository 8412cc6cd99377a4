/*
 * Requests an auth token with a user name and password, optionally naming the device, its details
 * and an expiry.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class TokenRequest : ApiRequestBase
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid? DeviceId { get; set; }
        public ApiDevice Device { get; set; }
        public DateTimeOffset? ExpirationUtc { get; set; }
    }
}
