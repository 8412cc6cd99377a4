/*
 * Runs a full sync for the signed-in account by resolving the account, store processor and API
 * client, then handing a SyncManager the stores, managers and callbacks it needs. Those callbacks
 * read book files, save reading positions and load or save the last sync time in app settings. A
 * background-sync flag is also kept in app settings: a successful Synchronize sets it, and later
 * background calls return early while it is set, until ResetBackgroundSyncFlag clears it.
 * ClearSyncStorage empties the sync book store on its own.
 */
using Nornelin.Api.Client;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.Processors;
using Reader.Shared;
using Reader.Shared.Utilities;
using Synchronization.Managers;
using Synchronization.Objects;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Reader.Functional.SyncAPI
{
    public class SyncApiManager : ApiManagerBase
    {
        /// <summary>
        /// Synchronize with syncInBackground set to false
        /// </summary>
        public async Task<bool> Synchronize()
        {
            return await this.Synchronize(false);
        }

        /// <summary>
        /// Master method for synchornization caled from the client(s)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Synchronize(bool syncInBackground)
        {
            // The account is loaded before the background check, so a missing account returns
            // false for both foreground and background calls.
            this.Account = await this.GetAccount();
            if (this.Account == null)
                return false;
            // Only background calls look at the flag; a foreground call syncs even when the flag
            // is set.
            if (syncInBackground == true && this.IsBackgroundSyncDone() == true)
                return false;

            this.Processor = StoreProcessorFactory.GetProcessor(this.Account) as NornelinProcessor;
            this.Client = this.Processor.Client;

            // prepare parameters:

            var syncBookDao = new SyncBookDAO();
            var bookInfoManager = new BookInfoManager();

            // SyncManager gets factories instead of concrete types, so it can create a
            // BookmarkManager for each file path and new BookMark objects only when it needs them.
            CreateBookmarkManagerInstanceHandler createBookmarkManagerInstanceHandler = (filePath) => new BookmarkManager(filePath);
            CreateBookmarkInstanceHandler createBookmarkInstanceHandler = () => new global::Client.ELNONIX.Objects.BookMark();
            UpdateCurrentIndexInSettingsHandler updateCurrentIndexInSettingsHandler = this.UpdateCurrentIndexInLocalSettings;

            FileOpeningHandler fileOpeningHandler = this.GetFileAsyncHandler;

            // The method group is passed as the delegate, so SyncManager can ask for authorization
            // itself at the point it needs it.
            Synchronization.Managers.AuthorizationRequestHandler authorizationRequestHandler = this.AuthorizationRequest;

            ApiClient apiClient = this.Client;
            SyncLogDAO syncLogDAO = new SyncLogDAO();

            CreateCategorySubsetInstanceHandler createCategorySubsetInstanceHandler = () => new CategorySubset();

            var categoryManager = new CategoryManager();
            SyncCategoryManager.CategoryInstanceHandler categoryInstanceHandler = () => new Category();

            LoadLastSyncTimeHandler loadLastSyncTimeHandler = this.LoadLastSyncTimeFromlocalSettings;
            SaveLastSyncTimeHandler saveLastSyncTimeHandler = this.UpdateLastSyncTimeInLocalSettings;

            // Only a true result sets the flag; on failure the flag keeps its value, so a later
            // background call is not blocked by this attempt.
            if (await new SyncManager(
                syncBookDao,
                bookInfoManager,
                createBookmarkManagerInstanceHandler,
                createBookmarkInstanceHandler,
                updateCurrentIndexInSettingsHandler,
                fileOpeningHandler,
                authorizationRequestHandler,
                apiClient,
                syncLogDAO,
                createCategorySubsetInstanceHandler,
                categoryManager,
                categoryInstanceHandler,
                loadLastSyncTimeHandler,
                saveLastSyncTimeHandler)
                .Synchronize() == true)
            {
                // A successful foreground sync sets the flag too, so background syncs are skipped
                // after it until ResetBackgroundSyncFlag is called.
                this.MarkBackgroundSyncIsDone();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Clear the sync storage
        /// </summary>
        /// <returns></returns>
        public async Task ClearSyncStorage()
        {
            var syncBookDao = new SyncBookDAO();
            await syncBookDao.Clear();
        }

        /// <summary>
        /// Method for getting the file used in the sync manager
        /// </summary>
        /// <param name="filePath">Path of the file</param>
        /// <returns></returns>
        public async Task<Stream> GetFileAsyncHandler(string filePath)
        {
            // Reads the whole file into memory and disposes the file stream, so the caller gets a
            // stream that is independent of the file.
            var res = await StorageFile.GetFileFromPathAsync(filePath);
            var stream = await res.OpenReadAsync();
            var st = stream.AsStream();
            var st2 = new MemoryStream();
            st.CopyTo(st2);
            st.Dispose();
            // CopyTo leaves the MemoryStream at its end, so the position must go back to 0 or the
            // caller would read nothing.
            st2.Position = 0;
            return st2;
        }

        /// <summary>
        /// Update the current index of the book in the local settings
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="index"></param>
        public void UpdateCurrentIndexInLocalSettings(string filePath, int index)
        {
            // Each book gets its own settings key built from its file path, so positions for
            // different files do not overwrite each other.
            AppSettingsManager.Current.SaveValue(PathUtilities.GetBookCurrentIndexKey(filePath), index);
        }

        /// <summary>
        /// Update the las sync time in the local Settings
        /// </summary>
        /// <param name="time"></param>
        public void UpdateLastSyncTimeInLocalSettings(DateTime time)
        {
            // Writing and parsing both use en-US, so the stored text reads back the same whatever
            // the device culture is; the default format keeps whole seconds only.
            AppSettingsManager.Current.SaveValue(PathUtilities.GetLastSyncTimeKey(), time.ToString(new CultureInfo("en-US")));
        }

        /// <summary>
        /// Load the last sync time
        /// </summary>
        /// <returns></returns>
        public DateTime LoadLastSyncTimeFromlocalSettings()
        {
            object valueByKey = AppSettingsManager.Current.GetValue(PathUtilities.GetLastSyncTimeKey());
            // With no stored time this returns DateTime.MinValue, the earliest possible time.
            if (valueByKey == null)
                return default(DateTime);
            else
                return DateTime.Parse((string)valueByKey, new CultureInfo("en-US"));
        }

        /// <summary>
        /// Used to mark that the background sync is done
        /// </summary>
        public void MarkBackgroundSyncIsDone()
        {
            AppSettingsManager.Current.SaveValue(PathUtilities.GetBackgroundSyncFlagKey(), true);
        }

        /// <summary>
        /// Used to reset the background sync flag
        /// </summary>
        public void ResetBackgroundSyncFlag()
        {
            AppSettingsManager.Current.SaveValue(PathUtilities.GetBackgroundSyncFlagKey(), false);
        }

        /// <summary>
        /// Check if the background sync is done
        /// </summary>
        /// <returns></returns>
        private bool IsBackgroundSyncDone()
        {
            object valueByKey = AppSettingsManager.Current.GetValue(PathUtilities.GetBackgroundSyncFlagKey());
            // An unset flag counts as not done, so the first background sync always runs; the cast
            // expects the bool written by the two methods above.
            if (valueByKey == null)
                return false;
            else
                return (bool)valueByKey;
        }
    }
}
