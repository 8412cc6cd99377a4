/*
 * Registration outcome, with an optional token.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class RegistrationResponse : ApiResponseBase
    {
        public RegistrationResult Result { get; set; }

        public string Token { get; set; }


        /// <summary>
        /// Leaves Result at its type's default value.
        /// </summary>
        public RegistrationResponse()
        {
        }

        /// <summary>
        /// Sets only Result; Token and the base fields stay unset.
        /// </summary>
        public RegistrationResponse(RegistrationResult result)
        {
            Result = result;
        }
    }
}
