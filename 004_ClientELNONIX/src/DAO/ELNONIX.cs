/*
 * Gives data-access classes their storage. DAOBase finds or creates a "Data" folder and a named
 * file in the app's local folder. It passes saving and loading of a collection of a given type to
 * DAOFileAccessDispatcher.Current, with an optional backup. DaoDb points a SQLite base class at a
 * database file in the local folder, lists its tables and upgrades one table's columns.
 */
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

namespace Client.ELNONIX.DAO
{
	public class DAOBase
	{
		private string xmlFileName;
		private Type collectionType;
		
		protected DAOBase(string xmlFileName, Type collectionType)
		{
			this.xmlFileName = xmlFileName;
			this.collectionType = collectionType;
		}
		private string DataDir { get { return "Data"; } }
		
		protected string DocumentPath
		{
			get
			{
				// Relative path with a backslash separator, for example "Data\books.xml" for a
				// file named books.xml.
				return string.Format("{0}\\{1}", this.DataDir, this.xmlFileName);
			}
		}

		protected async Task<StorageFolder> GetFolder()
		{
			StorageFolder folder = null;
			// GetFolderAsync throws when the folder is missing, so the empty catch leaves null and
			// the folder is created below.
			try { folder = await ApplicationData.Current.LocalFolder.GetFolderAsync(this.DataDir); }
			catch { }
			if (folder == null)
				folder = await ApplicationData.Current.LocalFolder.CreateFolderAsync(this.DataDir);
			return folder;
		}
		
		protected async Task<StorageFile> GetFile()
		{
			StorageFolder folder = await this.GetFolder();
			StorageFile file = null;
			try { file = await folder.GetFileAsync(this.xmlFileName); }
			catch { }
			if (file == null)
			{
				// OpenIfExists also covers a file that appears between the lookup and this call;
				// if creation throws too, null is returned.
				try { file = await folder.CreateFileAsync(this.xmlFileName, CreationCollisionOption.OpenIfExists); }
				catch { }
			}
			return file;
		}

		protected async Task SaveFeed(IList collection) { await this.SaveFeed(collection, false); }
		protected async Task SaveFeed(IList collection, bool createBackup)
		{
			await DAOFileAccessDispatcher.Current.Save(this.xmlFileName, collection, this.collectionType, createBackup);
		}

		protected async Task<IList> LoadFeed() { return await this.LoadFeed(false); }
		protected async Task<IList> LoadFeed(bool hasBackup)
		{
			return await DAOFileAccessDispatcher.Current.Load(this.xmlFileName, this.collectionType, hasBackup);
		}
	}
	
	public class DaoDb : DaoDbBase
	{
		private const string FName = "nornelin.db";

		public DaoDb() : base(Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, FName), FName) { }

		protected override void CreateTables()
		{
			this.CreateTable<Objects.BookInfo>();
			this.CreateTable<Objects.Genre>();
			this.CreateTable<Objects.BookToGenreLink>();
			this.CreateTable<Objects.CategorySubset>();
			this.CreateTable<Objects.InAppState>();
		}

		protected override void CheckStructure()
		{
			var currentColumns = DataBase.GetTableInfo("InAppState");
			// An InAppState table with exactly three columns lacks ValidThrough, so it is added;
			// other column counts, or null, leave the table as it is.
			if (currentColumns != null && currentColumns.Count == 3)
			{
				this.AddColumn("InAppState", "ValidThrough", "TEXT(255)");
			}
		}
	}
}
