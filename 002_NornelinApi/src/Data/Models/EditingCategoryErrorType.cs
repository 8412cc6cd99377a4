namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines editing category error types.
	/// </summary>
	public enum EditingCategoryErrorType : byte
	{
		/// <summary>
		/// Request is malformed or has insufficient data.
		/// </summary>
		InvalidRequest = 0,
		/// <summary>
		/// The category does not exist.
		/// </summary>
		NotExists = 1,
		/// <summary>
		/// The category is marked as deleted.
		/// </summary>
		AlreadyDeleted = 2,
	}
}
