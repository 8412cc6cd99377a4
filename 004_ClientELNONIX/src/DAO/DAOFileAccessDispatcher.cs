/*
 * Stores lists as XML files in the app's local "Data" folder and reads them back, through one
 * shared instance that keeps an entry per file path holding the last list and handing out read and
 * write tokens. Save finds or registers the entry, caches the list, awaits write permission for
 * its token, serializes once, writes the optional backup and then the main file, and redeems the
 * token in a finally block. Load returns the entry's cached list when it has one; otherwise it
 * registers a new entry, reads the file (or its backup), deserializes and caches the result. An
 * entry is removed from the list whenever it raises LastTokenRedeemed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using System.Xml.Serialization;
using Windows.Storage.Streams;
using Synchronization.Objects;


namespace Client.ELNONIX.DAO
{
    public class DAOFileAccessDispatcher
    {        
        /// <summary>
        /// Entries matched by path ignoring case; Get and Remove act only on the first match.
        /// </summary>
        private List<DAOFileAccessObject> feeds = new List<DAOFileAccessObject>();

        private DAOFileAccessDispatcher()
        {
        }

        /// <summary>
        /// Created eagerly; with the private constructor, every caller shares this instance and its
        /// entries.
        /// </summary>
        private static DAOFileAccessDispatcher current = new DAOFileAccessDispatcher();
        public static DAOFileAccessDispatcher Current
        {
            get
            {
                return current;
            }
        }

        public async Task Save(string filePath, IList list, Type collectionType)
        {
            await Save(filePath, list, collectionType, false);
        }

        public async Task Save(string filePath, IList list, Type collectionType, bool createBackup)
        {
            // A new entry is subscribed exactly once here, so its LastTokenRedeemed event later
            // removes it by path.
            DAOFileAccessObject feed = Get(filePath);
            if (feed == null)
            {
                feed = new DAOFileAccessObject()
                {
                    FilePath = filePath,
                };

                feeds.Add(feed);
                feed.LastTokenRedeemed += LastTokenRedeemedHandler;
            }

            // creates the write token to identify the current save procedure
            var token = feed.GenerateToken(DAOFileAccessToken.Permission.Write);

            // The list is cached on the entry before write permission is awaited.
            feed.SetFeed(list);

            await feed.GetWritePermission(token);

            try
            {
                // gets the destination file
                StorageFile file = await GetFile(filePath);
                // Serializing once into memory gives the backup and the main file identical bytes.
                XmlSerializer xmlSerializer = new XmlSerializer(collectionType);
                MemoryStream stream = new MemoryStream();
                xmlSerializer.Serialize(stream, list);
                byte[] serializedBytes = stream.ToArray();

                // checks if we should first store the backup
                if (createBackup)
                {
                    // gets the backup file
                    StorageFile _file = await GetFile(GetBackupName(filePath));
                    await FileIO.WriteBytesAsync(_file, serializedBytes);
                }
            
                // writes the destination file
                await FileIO.WriteBytesAsync(file, serializedBytes);
            }
            finally
            {
                // releases the token and makes the file available for subsequent writes
                feed.RedeemToken(token);
            }
        }

        /// <summary>
        /// Builds the name from the file name alone, so "books.xml" and "sub/books.xml" both become
        /// "books_backup.xml".
        /// </summary>
        private string GetBackupName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) + "_backup" + Path.GetExtension(fileName);
        }

        private DAOFileAccessObject Get(string filePath)
        {
            IEnumerable<DAOFileAccessObject> results = from feed in feeds
                       where feed.FilePath.Equals(filePath, StringComparison.OrdinalIgnoreCase)
                       select feed;

            // Null when no entry matches the path.
            return results.Count() > 0 ? results.First() : null;
        }

        private void Remove(string filePath)
        {
            // Stops after the first match, so a second entry with the same path stays in the list.
            for (int i = 0; i < feeds.Count; i++)
            {
                if (feeds[i] != null && feeds[i].FilePath.Equals(filePath, StringComparison.OrdinalIgnoreCase))
                {
                    feeds.RemoveAt(i);
                    break;
                }
            }
        }

        public async Task<IList> Load(string filePath, Type collectionType)
        {
            return await Load(filePath, collectionType, false);
        }

        public async Task<IList> Load(string filePath, Type collectionType, bool hasBackup)
        {
            DAOFileAccessObject feed = Get(filePath);
            if (feed != null)
            {
                string token = feed.GenerateToken(DAOFileAccessToken.Permission.Read);

                // The read token is held only while the cached list is fetched; a null result
                // falls through to reading from disk.
                IList cachedList = await feed.GetFeedAsync();

                feed.RedeemToken(token);

                if (cachedList != null)
                {
                    return cachedList;
                }
            }

            // A fresh entry is registered even if one for this path already exists but held no
            // list.
            feed = new DAOFileAccessObject()
            {
                FilePath = filePath
            };
            feeds.Add(feed);
            feed.LastTokenRedeemed += LastTokenRedeemedHandler;

            string tokenRead = feed.GenerateToken(DAOFileAccessToken.Permission.Read);

            StorageFile file = await GetFile(filePath);
            IRandomAccessStreamWithContentType content = null;
            // An open failure is swallowed and leaves content null, which the backup check below
            // treats like an empty file.
            try
            {
                content = await file.OpenReadAsync();
            }
            catch (Exception) { }

            // Example: the main file has size 0 and hasBackup is true, so the stream is disposed
            // and the "_backup" file is read instead.
            if ((content == null || content.Size == 0) && hasBackup)
            {
                if (content != null) content.Dispose();
                file = await GetFile(GetBackupName(filePath));
                // Unlike the main file, a failure opening the backup is not caught.
                content = await file.OpenReadAsync();

                // The recovery is logged as a failed sync of type ApplicationError.
                await new SyncLogDAO().Add(new SyncLog()
                {
                    Success = false,
                    SynchronizationAttemptedAt = DateTime.Now,
                    ErrorsInfo = "Recovered books list from backup",
                    ErrorType = SyncLog.LogType.ApplicationError
                });
            }

            IList list;
            using (content)
            using (Stream stream = content.AsStreamForRead())
                list = LoadFeed(stream, collectionType);
            // The list is cached before the read token is redeemed.
            feed.SetFeed(list);

            feed.RedeemToken(tokenRead);

            return list;
        }
                
        private void LastTokenRedeemedHandler(Object sender, EventArgs e)
        {
            Remove(((DAOFileAccessObject)sender).FilePath);
        }

        /// <summary>
        /// An empty stream or any deserialization error yields a new empty instance of
        /// collectionType, which therefore needs a public parameterless constructor and must
        /// implement IList.
        /// </summary>
        private IList LoadFeed(Stream stream, Type collectionType)
        {            
            XmlSerializer xmlSerializer = new XmlSerializer(collectionType);            

            IList list;
            try
            {
                if (stream.Length == 0)
                {
                    return (IList)Activator.CreateInstance(collectionType);
                }
                list = (IList)xmlSerializer.Deserialize(stream);
            }
            catch
            {
                return (IList)Activator.CreateInstance(collectionType);
            }

            return list;
        }

        private string DataDir
        {
            get
            {
                return "Data";
            }
        }

        /// <summary>
        /// Tries to get the folder and creates it only when the lookup throws or returns null.
        /// </summary>
        private async Task<StorageFolder> GetFolder()
        {
            StorageFolder folder = null;
            try
            {
                folder = await ApplicationData.Current.LocalFolder.GetFolderAsync(DataDir);
            }
            catch { }

            if (folder == null)
            {
                folder = await ApplicationData.Current.LocalFolder.CreateFolderAsync(DataDir);
            }

            return folder;
        }

        /// <summary>
        /// Opens the file if present, otherwise creates it; returns null if both attempts throw.
        /// </summary>
        private async Task<StorageFile> GetFile(string xmlFileName)
        {
            StorageFolder localFolder = await GetFolder();

            StorageFile file = null;
            try
            {
                file = await localFolder.GetFileAsync(xmlFileName);
            }
            catch { }

            if (file == null)
            {
                try
                {
                    file = await localFolder.CreateFileAsync(xmlFileName, CreationCollisionOption.OpenIfExists);
                }
                catch { }
            }

            return file;
        }
    }
}
