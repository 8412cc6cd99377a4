/*
 * Account profile: user and personal names, email, plan, and the current book count beside two
 * limits.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class ApiAccountInfo
    {
        public string UserName { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public ApiAccountPlan AccountPlan { get; set; }

        public int BookCount { get; set; }

        /// <summary>
        /// Two separate ceilings: one on stored books and one on books that can be synchronized.
        /// </summary>
        public int MaxBookCount { get; set; }

        public int MaxSynchronizableBookCount { get; set; }
    }
}
