using System.Threading;
using System.Threading.Tasks;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Provides background upload access.
	/// </summary>
	public interface IBackgroundUploader
	{
		/// <summary>
		/// Requests a background upload.
		/// </summary>
		/// <param name="book">Book.</param>
		/// <param name="uploadUrl">Upload url.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns></returns>
		Task<string> RequestUploadAsync(ILocalBook book, string uploadUrl, CancellationToken cancellationToken);
	}
}
