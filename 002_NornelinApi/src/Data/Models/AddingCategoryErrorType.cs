namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines adding category error types.
	/// </summary>
	public enum AddingCategoryErrorType : byte
	{
		/// <summary>
		/// Request is malformed or has insufficient data.
		/// </summary>
		InvalidRequest = 0,
		/// <summary>
		/// A category with the specified Id already exists.
		/// </summary>
		AlreadyExists = 1,
	}
}
