/*
 * Defines byte-backed outcome codes for a registration attempt, with zero meaning success.
 */
namespace Nornelin.Api.Data.Models
{
    public enum RegistrationResult : byte
    {
        Success = 0,
        /// <summary>
        /// Implicitly 1; each later member adds one, ending at 7.
        /// </summary>
        InvalidRequest,
        InvalidEmail,
        InvalidPassword,
        InvalidUserName,
        UserNameExists,
        EmailExists,
        ConfirmationEmailNotSent
    }
}
