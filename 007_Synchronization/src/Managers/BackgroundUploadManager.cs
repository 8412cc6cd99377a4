using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Client.Synchorinization;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Synchronization.Objects;

namespace Synchronization.Managers
{
    /// <summary>
    /// The Background Upload Manager is a wrapper around BackgroundUploader
    /// It provides a simple interface that encapsulates all of the creating,
    /// starting and tracking of uploads.
    /// </summary>
    public class BackgroundUploadManager : IBackgroundUploader
    {
        /// <summary>
        /// This methods calls required methods for starting or resuming upload.
        /// </summary>
        /// <param name="book">Book that you want to upload.</param>
        /// <param name="uploadUrl">Url to which you want to upload.</param>
        /// <param name="cancellationToken">You should provide this parameter if yow what to have ability to cancel uploading.</param>
        /// <returns>Object that identifies current action (based on GUID). It's used to resume the action.</returns>
        public async Task<string> RequestUploadAsync(ILocalBook book, string uploadUrl, CancellationToken cancellationToken)
        {
            // An upload already running for this file is resumed rather than started again, and
            // its existing GUID is returned so callers keep one identifier per file.
            var upload = await GetExistingUpload(((SyncBook) book).FilePath);

            if (upload != null)
            {
                // Attaching instead of starting avoids sending the same file twice after the app
                // restarts.
                await HandleUpload(upload, false, cancellationToken);
                return upload.Guid.ToString();
            }
            var file = await GetFileFromPath(((SyncBook) book).FilePath);
            // An empty string means the file could not be found under the local folder, so no
            // upload was created.
            if (file == null) return "";
            var uploader = new BackgroundUploader();
            // The server receives the bare file name in this header, not the local path.
            uploader.SetRequestHeader("Filename", file.Name);
            var uploadUpload = uploader.CreateUpload(new Uri(uploadUrl), file);
            await HandleUpload(uploadUpload, true, cancellationToken);
            return uploadUpload.Guid.ToString();
        }
        
        /// <summary>
        /// Used to get file from local storage.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <returns>Found file if everything is OK, else - null.</returns>
        async Task<IStorageFile> GetFileFromPath(string path)
        {
            try
            {
                // GetFileAsync takes a path relative to the local folder with backslashes. For
                // example, "<LocalFolder>/Books/a.epub" becomes "Books\a.epub".
                path = path.Replace("/", "\\");
                if (path.Contains(ApplicationData.Current.LocalFolder.Path))
                {
                    path = path.Replace(ApplicationData.Current.LocalFolder.Path, "");
                    // Drops the separator left after removing the folder prefix, which would
                    // otherwise make the path look rooted.
                    path = path.Remove(0, 1);
                }
                return await ApplicationData.Current.LocalFolder.GetFileAsync(path);
            }
            catch (Exception)
            {
                // Any lookup failure is reported as null rather than thrown.
                return null;
            }
        }

        /// <summary>
        /// Used to get existing upload.
        /// </summary>
        /// <param name="sourceFilePath">Path to local source file.</param>
        /// <returns>Existing upload if everything is OK, else - null.</returns>
        async Task<UploadOperation> GetExistingUpload(string sourceFilePath)
        {
            try
            {
                var currentUploads = await BackgroundUploader.GetCurrentUploadsAsync();
                var uploads = currentUploads
                    .Where(item => ((StorageFile) item.SourceFile).Path.Equals(sourceFilePath, StringComparison.OrdinalIgnoreCase));
                return uploads.Any() ? uploads.First() : null;
            }
            catch (Exception)
            {
                // A failure here means no upload is treated as existing, so a new one is created.
                return null;
            }
        }

        /// <summary>
        /// Used to start or attach new upload.
        /// </summary>
        /// <param name="upload">Upload.</param>
        /// <param name="start">Bool if you want to start it from the beginning.</param>
        /// <param name="cancellationToken">You should provide this parameter if yow what to have ability to cancel uploading.</param>
        async Task HandleUpload(UploadOperation upload, bool start, CancellationToken cancellationToken)
        {
            // Awaiting runs until the transfer finishes. A cancelled token ends the wait, and the
            // caller still gets the GUID.
            try
            {
                // Start or attach the upload.
                if (start)
                    await upload.StartAsync().AsTask(cancellationToken);
                else
                    await upload.AttachAsync().AsTask(cancellationToken);
                var response = upload.GetResponseInformation();
            }
            catch (TaskCanceledException) { }
            catch (Exception) { }
        }
    }
}
