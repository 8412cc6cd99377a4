using Nornelin.Api.Data.Models;

namespace Reader.Functional.SyncAPI
{
    /// <summary>
    /// Represent information about result of call ot PutRating asynchronous method.
    /// </summary>
    public class PutRatingApiResponse
    {
        /// <summary>
        /// Represents initial response from the api server.
        /// Null in case InternetUnavailable, AccountMissing or AuthorizationFailed.
        /// </summary>
        public PutRatingResponse ApiInitialResponse { get; set; }

        /// <summary>
        /// Represents result of client side checks before submitting request to the server.
        /// </summary>
        [System.ComponentModel.DefaultValue(ClientInternalResult.Ok)]
        public ClientInternalResult InternalResult { get; set; }


        /// <summary>
        /// Declared order matters: Ok is last, so the default enum value is InternetUnavailable,
        /// not Ok.
        /// </summary>
        public enum ClientInternalResult
        {
            InternetUnavailable,
            AccountMissing,
            AuthorizationFailed,
            Ok
        }
    }
}
