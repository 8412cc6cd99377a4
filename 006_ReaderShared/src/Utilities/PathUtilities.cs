using System;
using System.Threading.Tasks;
using Windows.Storage;

namespace Reader.Shared.Utilities
{
    /// <summary>
    /// Folders of the app under its local folder, and the keys under which per-book and sync
    /// values are kept in the local settings.
    /// </summary>
    public class PathUtilities
    {
        public static async Task<bool> FileExists(string filePath)
        {
            try
            {
                await StorageFile.GetFileFromPathAsync(filePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The reader reads the saved position back under the same key: "index_key_" and the file
        /// name without its extension.
        /// </summary>
        public static string GetBookCurrentIndexKey(string filePath)
        {
            return "index_key_" + System.IO.Path.GetFileNameWithoutExtension(filePath);
        }

        public static string GetLastSyncTimeKey()
        {
            return "last_sync_time";
        }

        public static string GetBackgroundSyncFlagKey()
        {
            return "background_sync_done";
        }

        /// <summary>
        /// Resolves a relative link of a feed against the feed's own address.
        /// </summary>
        public static string JoinRelativeUrlWithBaseUrl(string baseUrl, string relativeUrl)
        {
            return new Uri(new Uri(baseUrl), relativeUrl).AbsoluteUri;
        }

        public Task<StorageFolder> GetFolder(string folderName)
        {
            return GetFolder(folderName, ApplicationData.Current.LocalFolder);
        }

        /// <summary>
        /// Opens the subfolder, creating it when it is not there yet.
        /// </summary>
        public async Task<StorageFolder> GetFolder(string folderName, StorageFolder parentFolder)
        {
            return await parentFolder.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);
        }

        /// <summary>
        /// Opens a nested path such as "Stores\Name\Cache" under the parent, creating each level.
        /// </summary>
        public async Task<StorageFolder> GetComplexFolder(string folderPath, StorageFolder parentFolder)
        {
            StorageFolder folder = parentFolder;
            foreach (string segment in folderPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = await GetFolder(segment, folder);
            }
            return folder;
        }

        public Task<StorageFolder> GetBooksFolder()
        {
            return GetFolder("Books");
        }

        public Task<StorageFolder> GetPageBackgroundsFolder()
        {
            return GetFolder("PageBackgrounds");
        }
    }
}
