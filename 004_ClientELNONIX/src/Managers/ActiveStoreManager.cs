/*
 * Removes each store's cached folder along with its records: DeleteList clears every store's
 * folder under Stores, then passes the list to the base data-access deletion. Folder lookups go
 * through PathUtilities, and failures while clearing are swallowed.
 */
using Client.ELNONIX.DAO;
using Client.ELNONIX.Objects;
using Reader.Shared.Utilities;
using System;
using System.Threading.Tasks;
using Windows.Storage;

namespace Client.ELNONIX.Managers
{
    public class ActiveStoreManager : ActiveStoreDAO
    {

        #region [private methods]
        private async Task<StorageFolder> GetStoresFolder()
        {
            return await new PathUtilities().GetFolder("Stores");
        }
        #endregion

        #region [public]
        /// <summary>
        /// Returns void, so callers cannot await it; a missing Stores or store folder throws into
        /// the empty catch and nothing is deleted.
        /// </summary>
        public async void ClearCache(IStore store)
        {
            try
            {
                // check out the stores directory since it might not exist
                var storesDir = await GetStoresFolder();

                // get the particular store folder
                var dir = await new PathUtilities().GetFolder(store.Name, storesDir);

                // delete the directory 
                await dir.DeleteAsync();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Deletes depth-first: subfolders first, then files, then the folder itself; only errors
        /// from the final folder deletion are swallowed.
        /// </summary>
        private async Task DeleteDirectory(StorageFolder dir)
        {

            // get the sub dirs
            var subDirs = await dir.GetFoldersAsync();

            // look into them
            foreach (var subDir in subDirs)
            {
                await DeleteDirectory(subDir);
            }

            // get the files
            var files = await dir.GetFilesAsync();
            foreach (var file in files)
            {
                await file.DeleteAsync();
            }

            // now delete the directory
            try
            {
                await dir.DeleteAsync();
            }
            catch (Exception)
            {

            }

        }

        public override async Task DeleteList(StoreCollection list)
        {
            foreach (var store in list)
            {
                // Each call starts a deletion without waiting for it, so base.DeleteList may run
                // before the folders are gone.
                ClearCache(store);
            }

            await base.DeleteList(list);
        }
        #endregion
    }
}
