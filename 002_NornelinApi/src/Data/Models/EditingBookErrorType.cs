namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines editing book error types.
	/// </summary>
	public enum EditingBookErrorType : byte
	{
		/// <summary>
		/// Request is malformed or has insufficient data.
		/// </summary>
		InvalidRequest = 0,
		/// <summary>
		/// A book does not exist.
		/// </summary>
		NotExists = 1,
		/// <summary>
		/// A book is marked as deleted.
		/// </summary>
		AlreadyDeleted = 2,
		/// <summary>
		/// Synchronizable book quota has been exceeded.
		/// </summary>
		SynchronizableQuotaExceeded = 3,
	}
}
