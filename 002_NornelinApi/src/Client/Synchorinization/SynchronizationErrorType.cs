namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Defines synchronization error types.
	/// </summary>
	public enum SynchronizationErrorType
	{
		/// <summary>
		/// Indicates error in local storage. It can be caused by an incorrect local
		/// storage implementation, an unexpected situation or as a result of an attack.
		/// </summary>
		LocalStorageConsistencyError,
		/// <summary>
		/// Indicates an error while calling API endpoints.
		/// </summary>
		ApiError,
		/// <summary>
		/// Indicates that the user has exceeced book quotas.
		/// </summary>
		BookQuotaExceeded,
		/// <summary>
		/// Indicates that the user has exceeced synchronizable book quotas.
		/// </summary>
		SynchronizableBookQuotaExceeded,
		/// <summary>
		/// Indicates an API consistency error. It can be caused by an incorrect API
		/// implementation or as a result of calling API endpoints in an incorrect
		/// order. For example, you can't delete an addition for a non-existing book.
		/// </summary>
		ApiConsistencyError
	}
}
