using System;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Provides access to a local model.
	/// </summary>
	public interface ILocalModel
	{
		/// <summary>
		/// Gets or sets a value indicating whether this instance has local changes and
		/// should be synchronized.
		/// </summary>
		bool IsDirty { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance has been deleted.
		/// </summary>
		bool IsDeleted { get; set; }
		/// <summary>
		/// Gets or sets the time the model has been last changed locally.
		/// </summary>
		DateTimeOffset? LocalModifiedUtc { get; set; }
		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		Guid? Version { get; set; }
		/// <summary>
		/// Gets or sets the creation time.
		/// </summary>
		DateTimeOffset? CreatedUtc { get; set; }
		/// <summary>
		/// Gets or sets the time the model has been last changed on the server.
		/// </summary>
		DateTimeOffset? ModifiedUtc { get; set; }
	}
}
