/*
 * Base for SQLite data access objects whose database file is copied from the app package on first
 * use. Each data operation first runs CheckDatabase, which seeds the file when it is missing and
 * then calls the subclass's CheckStructure hook. The operation then opens the connection lazily
 * through DataBase, does its work, and closes the connection through Dispose, so no connection
 * stays open between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Reader.Shared.Utilities;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

namespace Client.ELNONIX.DAO
{
    using SQLite;

    public abstract class DaoDbBase:IDisposable
    {
        private SQLiteConnection _dataBase;
        protected abstract void CreateTables();
        protected abstract void CheckStructure();

        /// <summary>
        /// Static, so every instance of every subclass reads the values set by the most recent
        /// constructor call.
        /// </summary>
        private static string FName { get; set; }

        private static string ConnectionString { get; set; }
        protected DaoDbBase(string connectionString, string fName )
        {
            FName = fName;
            ConnectionString = connectionString;
        }

        /// <summary>
        /// When no file exists at ConnectionString, copies the packaged file named FName into the
        /// local folder and runs CreateTables; a failed copy is swallowed after a one-second pause.
        /// CheckStructure runs on every call, whether or not a copy was made.
        /// </summary>
        private async Task CheckDatabase()
        {
            if (!await Reader.Shared.Utilities.PathUtilities.FileExists(ConnectionString))
            {
                var storageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri($"ms-appx:///{FName}"));
                try
                {
                    await storageFile.CopyAsync(Windows.Storage.ApplicationData.Current.LocalFolder);
                    CreateTables();
                }
                catch
                {
                    await Task.Delay(1000);
                }

            }
            CheckStructure();
        }

        protected SQLiteConnection DataBase
        {
            // Opens a connection on first access; because Dispose sets the field to null, the next
            // access after a Dispose opens a fresh connection.
            get { return _dataBase ?? (_dataBase = new SQLiteConnection(ConnectionString, false)); }
        }

        /// <summary>
        /// Any error from creating the table is swallowed, so callers get no signal when it fails.
        /// </summary>
        protected virtual void CreateTable<T>()
        {
            try
            {
                DataBase.CreateTable<T>(CreateFlags.None);
                DataBase.Commit();
            }
            catch { }

        }

        /// <summary>
        /// Returns every row of T's table; if the query fails, the error is swallowed and an empty
        /// list is returned.
        /// </summary>
        protected async Task<IEnumerable<T>> GetTable<T>() where T : new()
        {
            await CheckDatabase();
            var lstResult = new List<T>();
            try
            {
                lstResult.AddRange(DataBase.Table<T>().Select(item => item));
            }
            catch
            {
            }

            Dispose();
            return lstResult;
        }

        /// <summary>
        /// Builds a raw ALTER TABLE statement from the three strings; any error, for example a
        /// column that already exists, is ignored.
        /// </summary>
        protected void AddColumn(string tableName, string columnName, string columnType)
        {
            try
            {
                var query = $"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnType};";
                DataBase.CreateCommand(query).ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update and Delete follow the same pattern: the connection is closed on both paths and
        /// the error is rethrown.
        /// </summary>
        protected async Task Insert(object item)
        {
            await CheckDatabase();
            try
            {
                DataBase.Insert(item);
                DataBase.Commit();
                Dispose();
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Inserts all items inside one transaction, so a failure on any item leaves none of them
        /// stored.
        /// </summary>
        protected async Task InsertList(IEnumerable<object> items)
        {
            await CheckDatabase();
            try
            {
                DataBase.BeginTransaction();
                foreach (var item in items)
                {
                    DataBase.Insert(item);
                }
                DataBase.Commit();
                // Reached only if every insert succeeded; after a failure the transaction is
                // rolled back and the connection closed.
                Dispose();
            }
            catch
            {
                // Rollback runs before Dispose, while the transaction's connection is still open.
                DataBase.Rollback();
                Dispose();
                throw;
            }
        }

        protected async Task Update(object item)
        {
            await CheckDatabase();
            try
            {
                DataBase.Update(item);
                DataBase.Commit();
                Dispose();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        protected async Task Delete(object item)
        {
            await CheckDatabase();
            try
            {
                DataBase.Delete(item);
                DataBase.Commit();
                Dispose();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Each item is deleted on its own, without an explicit transaction, and errors are
        /// swallowed rather than rethrown.
        /// </summary>
        protected async Task DeleteList(IEnumerable<object> items)
        {
            await CheckDatabase();
            try
            {
                foreach (var item in items)
                {
                    DataBase.Delete(item);
                }
                DataBase.Commit();
                Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Safe to call repeatedly: null-conditional calls skip a connection that is already
        /// closed, and close errors are ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _dataBase?.Close();
                _dataBase?.Dispose();
                _dataBase = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
