using System.Collections.Generic;
using Nornelin.Api.Data.Models;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// One failure found during synchronization, tied to the local model it concerns when there is
	/// one.
	/// </summary>
	public sealed class SynchronizationError
	{
		/// <summary>
		/// Gets or sets the associated model.
		/// </summary>
		public ILocalModel Model	{ get; set; }
		/// <summary>
		/// Gets or sets the error type. Should be present in all cases except when
		/// <see cref="ApiSynchronizationException.IsApiValidationError"/> is <c>true</c>.
		/// </summary>
		public SynchronizationErrorType? ErrorType { get; set; }
		/// <summary>
		/// Gets or sets the error message.
		/// </summary>
		public string ErrorMessage { get; set; }
		/// <summary>
		/// Gets or sets the list of API validation errors. Is set only when
		/// <see cref="ApiSynchronizationException.IsApiValidationError"/> is <c>true</c>.
		/// </summary>
		public IReadOnlyCollection<ApiValidationError> ApiValidationErrors { get; set; }
	}
}
