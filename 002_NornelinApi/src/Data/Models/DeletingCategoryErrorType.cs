namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines deleting category error types.
	/// </summary>
	public enum DeletingCategoryErrorType : byte
	{
		/// <summary>
		/// Request is malformed or has insufficient data.
		/// </summary>
		InvalidRequest = 0,
		/// <summary>
		/// A category with the specified Id does not exist.
		/// </summary>
		NotExists = 1,
	}
}
