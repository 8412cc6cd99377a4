using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// State handed to a synchronization run: where local data lives, how book files get uploaded,
	/// and an optional hook that confirms uploads.
	/// </summary>
	public sealed class ApiSynchronizationContext
	{
		/// <summary>
		/// Gets the local storage.
		/// </summary>
		public ILocalStorage Storage { get; private set; }
		/// <summary>
		/// Gets the background uploader.
		/// </summary>
		public IBackgroundUploader BackgroundUploader { get; private set; }
		/// <summary>
		/// Gets or sets the upload confirm handler.
		/// </summary>
		public Func<ICollection<DirtyBook>, CancellationToken, Task> UploadConfirmHandler { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ApiSynchronizationContext"/> class before synchornization.
		/// </summary>
		/// <param name="storage">Local storage. Must not be null.</param>
		/// <param name="backgroundUploader">Background uploader. Must not be null.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when <paramref name="storage" /> or <paramref name="backgroundUploader" /> is
		/// null.
		/// </exception>
		public ApiSynchronizationContext(ILocalStorage storage, IBackgroundUploader backgroundUploader)
		{
			// Both dependencies are required; only UploadConfirmHandler may be left null.
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));
			if (backgroundUploader == null)
				throw new ArgumentNullException(nameof(backgroundUploader));

			Storage = storage;
			BackgroundUploader = backgroundUploader;
		}
	}
}
