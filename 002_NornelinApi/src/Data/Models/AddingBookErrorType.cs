namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines adding book error types.
	/// </summary>
	public enum AddingBookErrorType : byte
	{
		/// <summary>
		/// Request is malformed or has insufficient data.
		/// </summary>
		InvalidRequest = 0,
		/// <summary>
		/// A book with the specified Id already exists.
		/// </summary>
		AlreadyExists = 1,
		/// <summary>
		/// Maximum book quota has been exceeded.
		/// </summary>
		/// <remarks>It's still possible to save the book but with <see cref="BookRequestBase.SynchronizationEnabled"/> flag set to false.</remarks>
		QuotaExceeded = 2,
		/// <summary>
		/// Maximum synchronizable book quota has been exceeded.
		/// </summary>
		SynchronizableQuotaExceeded = 3,
		/// <summary>
		/// The book has not been uploaded. Upload it with UploadBook before attempting to add it.
		/// </summary>
		NotUploaded = 4,
	}
}
