using System.Collections.Generic;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Outcome of a full run; Success holds only when there are no errors, whatever the step
	/// results hold.
	/// </summary>
	public sealed class SynchronizationResult
	{

		/// <summary>
		/// Gets a value indicating whether the synchronization has been successful.
		/// </summary>
		public bool Success => Errors == null || Errors.Count == 0;

		/// <summary>
		/// Gets a list of synchornization errors.
		/// </summary>
		public IReadOnlyCollection<SynchronizationError> Errors { get; set; }

		/// <summary>
		/// Gets the result of the commit request.
		/// </summary>
		public SynchronizationStepResult CommitResult { get; set; }

		/// <summary>
		/// Gets the result of the update request.
		/// </summary>
		public SynchronizationStepResult UpdateResult { get; set; }
	}
}
