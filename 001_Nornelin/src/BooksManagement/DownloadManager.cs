using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Reader.Shared.Utilities;
using System.Threading;


namespace Nornelin.BooksManagement
{
    public class DownloadManager
    {

        /// <summary>
        /// The transfers this manager is handling, shared by all running HandleDownloadAsync tasks.
        /// </summary>
        List<DownloadOperation> activeDownloads = new List<DownloadOperation>();
        CancellationTokenSource cts;

        public DownloadManager()
        {
            // One source for every transfer; its token is passed to both StartAsync and
            // AttachAsync.
            cts = new CancellationTokenSource();
            
        }

        public event DownloadResultHandler DownloadCompleted;

        public delegate void DownloadResultHandler(object sender, DownloadResultArgs e);

        void OnDownloadCompleted(DownloadResultArgs e)
        {
            if (DownloadCompleted != null)
                DownloadCompleted(this, e);
        }

        public class DownloadResultArgs : EventArgs

        {  
            public string Url { get; set; }

            public string GUID { get; set; }

            public string Message { get; set; }

            public ResultType Result { get; set; }

            public StorageFile ResultingFile { get; set; }
            public enum ResultType
            {
                Success, Failure
            }
        }
        
        /// <summary>
        /// Re-attaches to transfers the system is running that this manager is not handling yet
        /// (those of an earlier run) and waits until every one of them finishes, succeeds or fails.
        /// </summary>
        async Task DiscoverActiveDownloadsAsync()
        {
            IReadOnlyList<DownloadOperation> downloads = null;
            try
            {
                downloads = await BackgroundDownloader.GetCurrentDownloadsAsync();
            }
            catch (Exception e)
            {
                // A failed lookup reports Failure with no Url or GUID, and the queue call that
                // triggered it still carries on.
                OnDownloadCompleted(new DownloadResultArgs() { 
                    Message =  e.Message,
                    Result = DownloadResultArgs.ResultType.Failure});
                return;
            }
            // With no running transfers there is nothing to wait for.
            if (downloads.Count > 0)
            {

                List<Task> tasks = new List<Task>();
                foreach (DownloadOperation download in downloads)
                {
                    if (!activeDownloads.Exists(active => active.Guid == download.Guid))
                        tasks.Add(HandleDownloadAsync(download, false));
                }

                // Don't continue until all tasks are completed

                await Task.WhenAll(tasks);
            }
        }

        public void AddToDownloadQueue (string url, string uid)
        {
            AddToDownloadQueue(url, "", uid);
        }

        /// <summary>
        /// async void, so callers cannot await it or catch its errors; failures reach them only
        /// through DownloadCompleted.
        /// </summary>
        public async void AddToDownloadQueue(string url, string extension, string uid)
        {
         
            

            // A new download starts only after every transfer left from an earlier run has ended,
            // since this waits on them all.
            await DiscoverActiveDownloadsAsync();

            Uri source;
            if (!Uri.TryCreate(url, UriKind.Absolute, out source))
            {
                OnDownloadCompleted(new DownloadResultArgs()
                {
                    Message = "Invalid URL",
                    Result = DownloadResultArgs.ResultType.Failure
                });
                return;
            }



            
            StorageFile destinationFile;
            try
            {
                // Set download location
                StorageFolder folder = await new PathUtilities().GetFolder("Downloads");
                var filename = WebUtilities.GetFileNameFromUrl(url);
                // The extension is appended only when the name does not already end with it, ignoring
                // case, e.g. "book" plus ".epub" gives "book.epub".
                if (!String.IsNullOrEmpty(extension) && (!filename.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
                {

                    filename += extension;
                }

                // GenerateUniqueName keeps an existing file with the same name from being overwritten.
                destinationFile = await folder.CreateFileAsync(filename, CreationCollisionOption.GenerateUniqueName);
            }
            catch (Exception e)
            {
                // A rejected file name or a folder that can't be opened fails this download only.
                ImportingUIDispatcher.Current.Remove(uid);
                OnDownloadCompleted(new DownloadResultArgs()
                {
                    Message = e.Message,
                    Result = DownloadResultArgs.ResultType.Failure,
                    Url = url
                });
                return;
            }
            

           


            // Create download operation and add to download queue
            BackgroundDownloader downloader = new BackgroundDownloader();
            DownloadOperation download = downloader.CreateDownload(source, destinationFile);
            // The GUID is registered before the transfer starts, so progress callbacks can find
            // the cover from the first update.
            ImportingUIDispatcher.Current.AddDownloadGuid(download.Guid.ToString(), uid);
            await HandleDownloadAsync(download, true);
        }

        async Task HandleDownloadAsync(DownloadOperation download, bool start)
        {
            // Cancelled downloads still enter this as an error.
            try
            {
                activeDownloads.Add(download);

                Progress<DownloadOperation> progressCallback = new Progress<DownloadOperation>(operation => DownloadProgress(operation, false));
                if (start)
                {
                    // Start the download and attach a progress handler.
                    await download.StartAsync().AsTask(cts.Token, progressCallback);
                }
                else
                {
                    // The download was already running when the application started, re-attach the progress handler.
                    await download.AttachAsync().AsTask(cts.Token, progressCallback);
                }

                var responseInfo = download.GetResponseInformation();

                // A final progress call after the await ends, so the cover shows the closing value
                // and a Completed status raises Success, once.
                DownloadProgress(download, true);
            }
            catch (TaskCanceledException ex)
            {
             
                OnDownloadCompleted(new DownloadResultArgs()
                {
                    Message = ex.Message,
                    Result = DownloadResultArgs.ResultType.Failure,
                    ResultingFile = null,
                    Url = download.RequestedUri.AbsoluteUri,
                    GUID = download.Guid.ToString()
                });
            }
            catch (Exception ex)
            {
                OnDownloadCompleted(new DownloadResultArgs()
                {
                    Message = ex.Message,
                    Result = DownloadResultArgs.ResultType.Failure,
                    ResultingFile = null,
                    Url = download.RequestedUri.AbsoluteUri,
                    GUID = download.Guid.ToString()
                });
            }
            finally
            {
                // Runs on success and failure alike, so the list never keeps a finished operation.
                activeDownloads.Remove(download);
            }
        }
        void DownloadProgress(DownloadOperation download, bool final)
        {
            var dlCover = ImportingUIDispatcher.Current.GetByDownloadGuid(download.Guid.ToString());
            

            if (dlCover != null)
            {
                // Stays 100 when the total size is unknown (zero), which also avoids dividing by
                // zero.
                double percent = 100d;
                //Get bytes
                if (download.Progress.TotalBytesToReceive > 0)
                {
                    // Integer division on the ulong counts: 512 of 1024 bytes gives 50; 1 of 3
                    // gives 33, not 33.3.
                    percent = download.Progress.BytesReceived * 100 / download.Progress.TotalBytesToReceive;
                }

               dlCover.DownloadProgress = percent;
            }


            // Success is reported only by the final call, on a Completed status; a progress tick
            // that already shows Completed only moves the cover.
            if (final && download.Progress.Status == BackgroundTransferStatus.Completed)
            {

                OnDownloadCompleted(new DownloadResultArgs()
                {
                    Message = "100%",
                    Result = DownloadResultArgs.ResultType.Success,
                    ResultingFile = download.ResultFile as StorageFile,
                    Url = download.RequestedUri.AbsoluteUri,
                    GUID = download.Guid.ToString()
                });
            }
        }
    }
}
