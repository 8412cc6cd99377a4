/*
 * Brings books into the library from two sources: remote files queued on a DownloadManager, and
 * local files passed in directly. Each book gets a BookCover registered with the shared
 * ImportingUIDispatcher. Each file then goes to a queue of BookImportManager objects that run one
 * at a time, each finished import starting the next. New books have their UIDs stored in
 * ImportedItemsDao so that PerformSync can later offer to enable sync for them. When the
 * dispatcher's list clears, library views reload, AllOperationsCompleted fires and any duplicates
 * found are shown.
 */
using Nornelin.Controls.Popups;
using Nornelin.DataModel;
using Nornelin.DataModel.Objects;
using Nornelin.Settings;
using Nornelin.Sync;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Shared.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.UI.Popups;

namespace Nornelin.BooksManagement
{
    public class DownloadingAndImportingDirector
    {
        #region Events

        public event EventHandler AllOperationsCompleted;

        private void OnAllOperationsCompleted()
        {
            if (AllOperationsCompleted != null)
            {
                AllOperationsCompleted(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Public Members
        private DownloadManager downloadManager = null;

        /// <summary>
        /// Drains the stored UIDs: each is removed from the dao whether or not a matching book
        /// still exists, and only found books with sync turned off are collected.
        /// </summary>
        public async Task PerformSync()
        {
            ImportedItemsDao dao = new ImportedItemsDao();
            List<string> uids = await dao.GetList();

            BookInfoManager bookInfoManager = new BookInfoManager();
            List<BookCover> updatedCovers = new List<BookCover>();
            foreach (string uid in uids)
            {
                BookInfo book = await bookInfoManager.GetByUID(uid);
                await dao.Remove(uid);

                if (book != null)
                {
                    BookCover cover = book.ToBookCover();
                    if (!cover.SynchronizationEnabled)
                    {
                        updatedCovers.Add(cover);
                    }
                }
            }

            // Nothing happens when the user chose not to be asked and declined automatic sync;
            // otherwise sync is offered if some covers are unsynced or sync is off globally. For
            // example, DontAskAboutSync true with SyncNewBooksAutomatically false skips
            // everything, while DontAskAboutSync false with no covers and sync enabled also does
            // nothing.
            if (!(ContentSettings.Instance.DontAskAboutSync && !ContentSettings.Instance.SyncNewBooksAutomatically) 
                && (updatedCovers.Any() || !ContentSettings.Instance.IsSyncEnabled))
            {
                // The list may be empty here when only global sync is disabled.
                Action syncAction = () =>
                {
                    SyncAssistantMultipleItems assistant = new SyncAssistantMultipleItems(updatedCovers);
                    assistant.AttemptToEnableSync();
                };

                if (ContentSettings.Instance.DontAskAboutSync)
                {
                    syncAction();
                }
                else
                {
                    DialogManager.ShowYesNoMessage(Localization.AppResourceManager.Current.GetString("MsgBox_Question_Header"),
                        Localization.AppResourceManager.Current.GetString("Book_Details_DoYouWantToSync"),
                        async (s, args) =>
                            {
                                bool wantTosync = args == DialogManager.Result.FirstButton;
                                // The sender is treated as a bool; when true, the answer is stored
                                // as the automatic choice and the question is not asked again.
                                if((bool)s)
                                {
                                    ContentSettings.Instance.SyncNewBooksAutomatically = wantTosync;
                                    ContentSettings.Instance.DontAskAboutSync = true;
                                }
                                if (wantTosync)
                                {
                                   // Sync starts one second after a yes answer.
                                   await Task.Delay(1000);
                                   syncAction();
                                }
                            },
                        Localization.AppResourceManager.Current.GetString("MsgBox_DontAskAgain"));
                }
            }
        }

        /// <summary>
        /// Starts true in the constructor, so ListClearedHandler does nothing until a caller sets
        /// it to false.
        /// </summary>
        public bool ListClearedEventDisabled { get; set; }
        #endregion
        #region Constructor
        /// <summary>
        /// ImportingUIDispatcher.Current is shared, so each director built adds another ListCleared
        /// handler.
        /// </summary>
        public DownloadingAndImportingDirector()
        {
            ListClearedEventDisabled = true;
            downloadManager = new DownloadManager();
            downloadManager.DownloadCompleted += new DownloadManager.DownloadResultHandler(DownloadCompletedHandler);
            ImportingUIDispatcher.Current.ListCleared += new EventHandler(ListClearedHandler);        
        }

        /// <summary>
        /// Reloads the library groups and recent items before raising AllOperationsCompleted, so
        /// subscribers see refreshed data.
        /// </summary>
        private async void ListClearedHandler(object sender, EventArgs e)
        {
            if (!ListClearedEventDisabled )
            {

                LibraryDataSource2.ReLoadGroups();

                await BookShelfDataSource.RelodRecentItems();
                OnAllOperationsCompleted();
                if (ImportingUIDispatcher.Current.Duplicates.Any())
                {
                    new SettingsUIManager().ShowDuplicates().FillData();
                    // A batch's duplicates are shown once.
                    ImportingUIDispatcher.Current.Duplicates.Clear();
                }
            }
            
        }
       
        private async void DownloadCompletedHandler(object sender, DownloadManager.DownloadResultArgs e)
        {
            // A success with no resulting file is treated like a failure.
            if (e.Result == DownloadManager.DownloadResultArgs.ResultType.Success && e.ResultingFile != null)
            {
                BookCover cover = ImportingUIDispatcher.Current.GetByDownloadGuid(e.GUID);
                
                try
                {
                    BookInfoManager manager = new BookInfoManager();
                    // A book stored under the download URL as its UID is deleted so the new file
                    // replaces it; any exception is swallowed so the import still goes ahead.
                    BookInfo book = await manager.GetByUID(e.Url);                    
                    if (book != null)
                    {
                        await manager.DeleteBook(book);
                    }
                }
                catch
                {

                }

                // Without a cover in the dispatcher, the downloaded file is not imported.
                if (cover != null)
                {
                    QueueImport(e.ResultingFile, cover);
                }
                cover = null;

            }
            else
            {
                // A failed download, or one with no resulting file, drops its cover from the
                // dispatcher before the error is shown; a failure that comes before the transfer
                // is made carries no GUID to remove it by.
                if (e.GUID != null) ImportingUIDispatcher.Current.RemoveByGuid(e.GUID);
                //show error message
                MessageDialog dialog = new MessageDialog(e.Message);
                await dialog.ShowAsync();

            }
        }

        /// <summary>
        /// Covers with an empty FilePath are ignored; FilePath serves as the download address and
        /// UniqueIdentifier as the download's identifier.
        /// </summary>
        public void AddDownload(BookCover cover)
        {
            if (!String.IsNullOrEmpty(cover.FilePath))
            {
                cover.AquiringStatus = BookCover.ImportingStatus.Downloading;
                cover.DownloadProgress = 0;
                ImportingUIDispatcher.Current.Add(cover);
                downloadManager.AddToDownloadQueue(cover.FilePath, GetExtensionByContentType(cover.ContentType), cover.UniqueIdentifier);
            }

        }

        /// <summary>
        /// Content types not listed give an empty extension.
        /// </summary>
        private string GetExtensionByContentType(StoreContentType contentType)
        {
            switch (contentType)
            {
                case StoreContentType.Epub:
                    return ".epub";
                case StoreContentType.Fb2:
                    return ".fb2";
                case StoreContentType.Txt:
                    return ".txt";
                case StoreContentType.Zip:
                    return ".zip";
                default:
                    return "";
            }
        }

        /// <summary>
        /// A local file gets a fresh cover whose identifier is a new GUID and whose title is the
        /// file's display name.
        /// </summary>
        public void AddImport(Windows.Storage.StorageFile file)
        {
            var cover = GenerateCover(file);
            ImportingUIDispatcher.Current.Add(cover);
            QueueImport(file, cover);
        }

        private BookCover GenerateCover(Windows.Storage.StorageFile file)
        {
            return new BookCover() { UniqueIdentifier = Guid.NewGuid().ToString(), Title = file.DisplayName };
        }

        /// <summary>
        /// Only the first manager in an idle queue is started here; later ones wait for
        /// BookImportFinishedHandler. With three files added in a row, the first sees a count of 1
        /// and starts, while the second and third see 2 and 3 and wait.
        /// </summary>
        private void QueueImport(Windows.Storage.StorageFile file, BookCover cover)
        {
            var manager = new BookImportManager();
            manager.File = file;

            cover.AquiringStatus = BookCover.ImportingStatus.Importing;
            cover.DownloadProgress = 0;

            manager.BookCoverUID = cover.UniqueIdentifier;
            manager.Version = cover.Version;

            manager.BookImportFinished += BookImportFinishedHandler;
            BookImportManagerFactory.Current.Add(manager);

            if (BookImportManagerFactory.Current.GetActiveManagers().Count == 1)
            {
                InitiateNextImport();
            }
        }

        /// <summary>
        /// Always starts the manager at index 0, so finished managers must be removed first.
        /// </summary>
        private void InitiateNextImport()
        {
            if (BookImportManagerFactory.Current.GetActiveManagers().Count > 0)
            {
                BookImportManagerFactory.Current.GetActiveManagers()[0].ImportLocalFile();
            }
        }

        /// <summary>
        /// A duplicate fills in the cover's author and title and joins Duplicates for
        /// ListClearedHandler to show, while a new book's UID is recorded for PerformSync.
        /// </summary>
        private async void BookImportFinishedHandler(BookImportManager manager, BookInfo book, bool bookAlreadyExists)
        {
            var cover = ImportingUIDispatcher.Current.GetByUID(manager.BookCoverUID);

            
            if (bookAlreadyExists)
            {
                if (cover != null && book != null)
                {
                    cover.Author = book.Author;
                    cover.Title = book.Title;
                    cover.OnDuplicateBookFound();

                    ImportingUIDispatcher.Current.Duplicates.Add(cover);
                }
            }
            else
            {
                if (cover != null && book != null)
                {
                    await new ImportedItemsDao().Add(book.UID);
                }
            }

            // The manager is removed before InitiateNextImport, so index 0 then holds the next
            // waiting manager rather than this one.
            BookImportManagerFactory.Current.Remove(manager);

            ImportingUIDispatcher.Current.Remove(manager.BookCoverUID);

            InitiateNextImport();

            // A non-duplicate import that lacks either the cover or the book shows the import
            // error dialog instead.
            if (!bookAlreadyExists)
            {
                if (cover != null && book != null)
                {
                    UpdateCoverToLocal(cover, book);
                    cover.OnImportCompleted();
                }
                else
                {
                    await new MessageDialog(Localization.AppResourceManager.Current.GetString("DownloadingAndImportingDirector_ImportError")).ShowAsync();
                }
            }
        }
        
        /// <summary>
        /// Changes the identifier from the download or GUID value to the book's UID; this runs
        /// after the cover was removed from the dispatcher under its earlier identifier.
        /// </summary>
        private void UpdateCoverToLocal(BookCover cover, BookInfo book)
        {
            cover.AquiringStatus = BookCover.ImportingStatus.Finished;
            cover.FilePath = book.FilePath;
            cover.ImagePath = book.TitleImagePath;
            cover.IsLocal = true;
            cover.UniqueIdentifier = book.UID;
        }
        #endregion
    }
}
