using System.Collections.Generic;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Represents a result of a single ApiSynchronization step.
	/// </summary>
	public sealed class SynchronizationStepResult
	{
		/// <summary>
		/// Gets or sets a collection of added models.
		/// </summary>
		public IReadOnlyCollection<ILocalModel> Added { get; set; }
		/// <summary>
		/// Gets or sets a collection of modified models.
		/// </summary>
		public IReadOnlyCollection<ILocalModel> Modified { get; set; }
		/// <summary>
		/// Gets or sets a collection of deleted models.
		/// </summary>
		public IReadOnlyCollection<ILocalModel> Deleted { get; set; }

		/// <summary>
		/// Gets a value indicating whether this result is empty.
		/// </summary>
		public bool IsEmpty =>
			(Added == null || Added.Count == 0) && (Modified == null || Modified.Count == 0) && (Deleted == null || Deleted.Count == 0);
	}
}
