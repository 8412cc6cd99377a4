namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines deleting book error types.
	/// </summary>
	public enum DeletingBookErrorType : byte
	{
		/// <summary>
		/// Request is malformed or has insufficient data.
		/// </summary>
		InvalidRequest = 0,
		/// <summary>
		/// A book with the specified Id does not exist.
		/// </summary>
		NotExists = 1,
	}
}
