/*
 * Sign-up details: user name, email, password and a float time zone, plus an optional token
 * request with an expiry and a device id.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class RegistrationRequest : ApiRequestBase
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public float? TimeZone { get; set; }
        public bool RequestToken { get; set; }
        public DateTimeOffset? TokenExpirationUtc { get; set; }
        public Guid? DeviceId { get; set; }
    }
}
