/*
 * Imports a book file chosen by the user into the local library and reports progress on the
 * matching cover. ImportLocalFile sorts the file by type: a .zip is unpacked into the books
 * folder, an EPUB is copied and then extracted, and other supported formats are copied. Import
 * then builds a BookInfo from the book's own metadata merged with the BookCover that
 * ImportingUIDispatcher holds under BookCoverUID. It skips duplicates, stores downloaded
 * categories and bookmarks, and inserts the record. ImportBook then converts the sections into
 * word-indexed content and writes chapter bookmarks and the word total. File and BookCoverUID must
 * be set before ImportLocalFile runs, and every path ends by raising BookImportFinished, with a
 * null book on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Callisto.Controls;
using Windows.UI.ViewManagement;
using Windows.Storage.Pickers;
using Windows.UI.Popups;
using Nornelin.Api.Data.Models;
using Nornelin.DataModel;
using Nornelin.DataModel.Objects;
using Nornelin.Api.Client;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Shared.Utilities;
using Windows.Storage;
using Nornelin.Controls;
using Reader.Shared;
using Nornelin.Utilities;
using Reader.Functional.Conversion;
using Reader.Functional.Objects;
using Reader.Functional.Processors;
using Reader.Functional.SyncAPI;
using Reader.Shared.Objects.Epub;
using Synchronization.Objects;


namespace Nornelin.BooksManagement
{
    /// <summary>
    /// One instance handles one import, and its whole state is held in File, BookCoverUID and
    /// Version.
    /// </summary>
    public class BookImportManager
    {
        private string id;

        /// <summary>
        /// Subscribers get the stored BookInfo on success and null when the import stops; the flag
        /// is true only when a book with the same title and author was already in the library.
        /// </summary>
        public event ImportedBookHandler BookImportFinished;

        /// <summary>
        /// The null check lets the import run with no subscribers without throwing.
        /// </summary>
        private void OnBookImportFinished(BookImportManager manager, BookInfo book,
                                          bool bookAlreadyExists = false)
        {
            if (BookImportFinished != null)
            {
                BookImportFinished(manager, book, bookAlreadyExists);
            }
        }

        /// <summary>
        /// Returns BookCoverUID, so a manager is identified by the cover it imports for.
        /// </summary>
        public string Id
        {
            get { return BookCoverUID; }
        }

        /// <summary>
        /// This is called both with full paths and with a bare extension such as File.FileType.
        /// </summary>
        private Formats GetFormat(string filePath)
        {
            return FileUtilities.GetFormat(filePath);
        }

        public StorageFile File { get; set; }

        /// <summary>
        /// This is the key used to find the cover in ImportingUIDispatcher, and it also becomes the
        /// stored file name when it parses as a Guid.
        /// </summary>
        public string BookCoverUID { get; set; }

        /// <summary>
        /// When set, this is stored on the BookInfo in the "N" Guid format: 32 hex digits with no
        /// hyphens.
        /// </summary>
        public Guid? Version { get; set; }

        /// <summary>
        /// Progress is on a 0 to 100 scale, and this import passes 1, 10, 50, 70, 95 and 100.
        /// Nothing happens when no cover is registered under BookCoverUID.
        /// </summary>
        private void SetProgress(double progress)
        {
            BookCover book = ImportingUIDispatcher.Current.GetByUID(BookCoverUID);
            if (book != null)
            {
                book.DownloadProgress = progress;
            }
        }


        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions; the outcome
        /// reaches them only through BookImportFinished.
        /// </summary>
        public async void ImportLocalFile()
        {
            if (File == null)
            {
                OnBookImportFinished(this, null);
                return;
            }

            try
            {
                String filePath;
                SetProgress(1);
                // Archives are unpacked under BookCoverUID, and an empty resulting path ends the
                // import with a null book.
                if(File.FileType.ToLower().Equals(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    filePath = await ImportZip(File); 
                    if (String.IsNullOrEmpty(filePath))
                    {
                        OnBookImportFinished(this, null);
                        return;
                    }

                    // An EPUB taken from an archive still needs its contents extracted before
                    // Import can read it.
                    if (GetFormat(filePath) == Formats.EPUB)
                    {
                        await new FileProcessor().CopyToBooksFolderFromEpub(filePath);
                    }
                    await Import(filePath);
                }
                else
                {
                    // Outside archives, the format is judged from the file extension alone.
                    Formats format = GetFormat(File.FileType);
                    if (format == Formats.EPUB)
                    {
                        // The EPUB is first copied under the generated name, then its contents are
                        // extracted beside it, and only then is it imported.
                        filePath = await new FileProcessor().CopyToBooksFolder(File, GenerateNewFileName(File));
                        String epubFilePath = filePath;
                        await new FileProcessor().CopyToBooksFolderFromEpub(epubFilePath);
                        await Import(epubFilePath);
                    }
                    else if (format != Formats.NONE)
                    {
                        // Other recognised formats are copied and imported without any extraction
                        // step.
                        await ImportUnpackedFile(File, GenerateNewFileName(File));
                    }
                    else
                    {
                        // The user sees a dialog for an unsupported type, and the event still
                        // fires with a null book so listeners can clear the pending cover.
                        MessageDialog md = new MessageDialog("Sorry, this fileType is not supported");
                        await md.ShowAsync();
                        OnBookImportFinished(this, null);
                    }
                }
                
            }
            catch (Exception e)
            {
                // Any failure, including one inside Import after progress has started, ends with a
                // null book, and the cover keeps its last progress value.
                OnBookImportFinished(this, null);
            }
        }

        /// <summary>
        /// If BookCoverUID parses as a Guid, the file is named after it, for example that Guid plus
        /// ".epub". Otherwise a new hyphenated Guid is used. Because Import takes the BookInfo UID
        /// from this file name, the UID then matches the cover.
        /// </summary>
        private string GenerateNewFileName(StorageFile file)
        {
            string fileExtension = file.FileType;
            Guid temp;
            if (Guid.TryParse(BookCoverUID, out temp))
            {
                return BookCoverUID + fileExtension;
            }
            return Guid.NewGuid() + fileExtension;
        }

        /// <summary>
        /// Precondition: filePath points to the copied book in the books folder. Import finishes by
        /// calling ImportBook on that same path.
        /// </summary>
        private async Task Import(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                OnBookImportFinished(this, null);
                return;
            }

            SetProgress(10);
            // For the title and description, the book's own values win over the cover's. For the
            // author, the cover's value wins when it is not empty.
            var manager = new BooksManager(filePath, GetFormat(filePath));
            var description = manager.GetDescription();
            var mangaTitle = manager.GetTitle();
            // The value is a BookCover, not a UID, and it is null when no cover is registered, in
            // which case the cover fields stay empty strings.
            var coverUID = ImportingUIDispatcher.Current.GetByUID(BookCoverUID);
            var coverDescription = "";
            var coverAuthor = "";
            var coverTitle = "";
            if (coverUID != null)
            {
                coverDescription = coverUID.Description;
                coverAuthor = coverUID.Author;
                coverTitle = coverUID.Title;
            }

            var bookInfo = new BookInfo { CurrentPageStartsAt = 0, FilePath = filePath };
            string titleImagePath = await manager.GetTitleImagePath();
            bookInfo.TitleImagePath = titleImagePath;
            bookInfo.Thumbnail = "";
            bookInfo.Author = string.IsNullOrEmpty(coverAuthor) ? manager.GetAuthor() : coverAuthor;
            bookInfo.Title = string.IsNullOrEmpty(mangaTitle) ? coverTitle : mangaTitle;
            bookInfo.LastOpened = DateTime.Now;

            bookInfo.Genres = manager.GetGenres();
            if (coverUID != null) bookInfo.SynchronizationEnabled = coverUID.SynchronizationEnabled;
            bookInfo.IsNew = true;
            // The UID is the stored file name without its extension, so "abc.epub" gives "abc".
            bookInfo.UID = Path.GetFileNameWithoutExtension(filePath);
            // When the book has no description, the cover's description is used, and it falls back
            // to an empty string.
            bookInfo.Description = string.IsNullOrEmpty(description) ? coverDescription == "" ? "" : coverDescription : description;

            var bi = bookInfo;

            // Duplicates are matched on normalised title and author. A match stops the import
            // unless the cover's image path starts with "/SampleBooks", so sample books can be
            // imported again.
            bool bookAlreadyExists = await IsBookAlreadyInLibrary(bi.Title, bi.Author);
            if (bookAlreadyExists && (coverUID == null || !coverUID.ImagePath.StartsWith("/SampleBooks")))
            {
                OnBookImportFinished(this, bi, true);
                return;
            }
            if (Version != null) bi.Version = Version.Value.ToString("N");

            if (String.IsNullOrEmpty(bi.TitleImagePath))
            {
                // A bundled default image is used when the book provides no cover image.
                bi.TitleImagePath = "ms-appx:///Assets/DefaultCover.jpg";
            }

            if (coverUID != null)
            {
                // The cover is written back with the merged values so that whatever shows the
                // cover reflects the imported metadata.
                coverUID.ImagePath = bi.TitleImagePath;
                coverUID.Title = bi.Title;
                coverUID.Author = bi.Author;
                coverUID.Description = bi.Description;

                // ========= If Downloaded Categories exist ========= 
                if (coverUID.NornelinDownloadData != null)
                {
                    bi.Categories = coverUID.NornelinDownloadData.Categories;
                    // The categories, reading position and last-opened time downloaded with the
                    // book replace the local defaults.
                    bi.CurrentPageStartsAt = coverUID.NornelinDownloadData.CurrentPageStartsAt;
                    bi.LastOpened = coverUID.NornelinDownloadData.LastOpened;

                    // Save bookmark so that reader can detect and go to the anchor
                    if (bi.CurrentPageStartsAt > 0)
                    {
                        // The position is saved only when it is past the start, under a key taken
                        // from the file path.
                        AppSettingsManager.Current.SaveValue(PathUtilities.GetBookCurrentIndexKey(bi.FilePath),
                                                             bi.CurrentPageStartsAt);
                    }

                    await MakeSureUserCategoriesExistLocally(bi);
                }

                // ============ If Downloaded Bookmarks exist ========== 
                if (coverUID.NornelinDownloadedBookmarks != null &&
                    coverUID.NornelinDownloadedBookmarks.Length != 0)
                {
                    // Downloaded bookmarks are pointed at the new local file path before they are
                    // stored.
                    foreach (var bmk in coverUID.NornelinDownloadedBookmarks)
                    {
                        bmk.BookFilePath = bi.FilePath;
                    }
                    await new BookmarkManager(bi.FilePath).InsertList(coverUID.NornelinDownloadedBookmarks.Cast<IBookMark>().ToArray());
                }
            }




            SetProgress(50);

            // Short pauses separate the progress steps of 50 and 70.
            await Task.Delay(500);

            // The record must exist before ImportBook runs, because ImportBook reads it back by
            // file path and updates it.
            await new BookInfoManager().Insert(bi);

            SetProgress(70);

            await Task.Delay(500);

            await ImportBook(filePath);

            SetProgress(95);
            // Progress goes from 95 to 100 with nothing in between.
            SetProgress(100);

            OnBookImportFinished(this, bi);
        }

        /// <summary>
        /// This returns false when either the title or the author is empty, so books missing either
        /// value are never treated as duplicates.
        /// </summary>
        private async Task<bool> IsBookAlreadyInLibrary(string title, string author)
        {
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(author))
            {
                return false;
            }

            var bookInfos = await new BookInfoManager().GetList();

            return bookInfos.Where((book) => StringIsSame(book.Title, title)
                && StringIsSame(book.Author, author)).ToList().Any();
        }

        /// <summary>
        /// Runs of spaces and outer spaces are collapsed and case is ignored, so "The  Hobbit "
        /// matches "the hobbit". Only space characters are collapsed, not tabs.
        /// </summary>
        private bool StringIsSame(string item1, string item2)
        {
            return RemoveAdditionalSpaces(item1).Equals(RemoveAdditionalSpaces(item2), StringComparison.OrdinalIgnoreCase);
        }

        private string RemoveAdditionalSpaces(string item)
        {
            string[] words = item.Split(new string[]{" "}, StringSplitOptions.RemoveEmptyEntries);

            return string.Join(" ", words);
        }

        /// <summary>
        /// When custom categories on the book are not yet stored locally, the server's categories
        /// are fetched and those not yet stored are inserted. The fetch is skipped when there are
        /// none or when all are already present.
        /// </summary>
        private async Task MakeSureUserCategoriesExistLocally(BookInfo bi)
        {
            // A book with no categories needs no server call.
            if (bi.Categories.Length == 0)
            {
                return;
            }

            if (await AllUserCategoriesAreAvailable(bi))
            {
                return;
            }

            // Server categories are converted, and the user categories already synced locally are
            // fetched for comparison.
            var categories = (await new CategoryApiManager().DownloadCategories()).Select(ToCategory).ToList();
            var localCategories = await new CategoryManager().GetSyncUserCategories();

            // This is a left outer join. It keeps every server category whose id is not among the
            // user categories already stored locally, those marked deleted but not yet synced too.
            var modifiedCategories = (from convCat in categories
                                      join exCat in localCategories on convCat.Id equals exCat.Id into newSet
                                      from ns in newSet.DefaultIfEmpty()
                                      select new { Category = convCat, EmptyCat = (ns == null) })
                                     .Where(item => item.EmptyCat).ToList();

            // Nothing is written when every server category already has a local match.
            if (modifiedCategories.Any())
            {
                var categoryManager = new CategoryManager();
                var categoriesToUpdate = modifiedCategories.Select(item => item.Category).ToList();
                await categoryManager.InsertList(categoriesToUpdate);
            }
        }

        /// <summary>
        /// A missing LocalModifiedUtc falls back to DateTime.UtcNow, while a present value is
        /// converted to local time. Every converted category is marked UserCreated.
        /// </summary>
        private Category ToCategory(ApiCategory apiCat)
        {
            return new Client.ELNONIX.Objects.Category
            {
                Id = apiCat.Id,
                Name = apiCat.DisplayName,
                LocalModified = apiCat.LocalModifiedUtc == null ? DateTime.UtcNow : apiCat.LocalModifiedUtc.Value.DateTime.ToLocalTime(),
                Kind = CategoryKind.UserCreated,
                Version = apiCat.Version
            };
        }

        /// <summary>
        /// Counts the book's user-created categories that have a local category with the same Id
        /// and compares that to the total number of user-created categories. For example, a book
        /// holding A, B and C with only A and C stored locally gives 2 against 3, so the result is
        /// false.
        /// </summary>
        private async Task<bool> AllUserCategoriesAreAvailable(BookInfo bi)
        {
            var existingCategories = bi.Categories;
            var localCategories = await new CategoryManager().GetList();

            var updatedCategories = (from item in existingCategories
                                     join localCat in localCategories on item.Id equals localCat.Id
                                     where item.Kind == CategoryKind.UserCreated
                                     select item).ToList();

            var userCreatedCategories = bi.Categories.Where(item => item.Kind == CategoryKind.UserCreated).ToList();

            return updatedCategories.Count() == userCreatedCategories.Count();
        }

        /// <summary>
        /// Returns null rather than an empty string when nothing was extracted.
        /// </summary>
        private async Task<string> ImportZip(StorageFile zipFile){
            string filePath = await new FileProcessor().CopyToBooksFolderFromZip(zipFile, BookCoverUID);
            if (String.IsNullOrEmpty(filePath))
            {
                return null;
            }
            return filePath;
        }

        private async Task ImportUnpackedFile(StorageFile file, string fileName)
        {
            string filePath = await new FileProcessor().CopyToBooksFolder(file, fileName);
            await Import(filePath);
        }
        /// <summary>
        /// Walks the navigation points in order. Each point is matched to a section by
        /// ContentSource. A section's first appearance converts it into content items numbered from
        /// the running word index and appends them. Later points to the same section reuse that
        /// earlier range instead of converting again. The final running index becomes TotalWords.
        /// </summary>
        public async Task ImportBook(string fileName)
        {
            var format = FileUtilities.GetFormat(fileName);
            BookmarkManager bookmarkManager = new BookmarkManager(fileName);
            var title = Path.GetFileNameWithoutExtension(fileName);

            ContentItemCollection contentItems = new ContentItemCollection();
            var processor = ProcessorFactory.GetProcessor(format, fileName);
            var sections = processor.Sections;
            var navigationItems = processor.NavigationItems;
            int startingWordIndex = 0;
            var bookmarks = new List<BookMark>();
            Dictionary<string, int[]> contentItemsIndiciesBySectionId = new Dictionary<string, int[]>();

            for (int i = 0; i < navigationItems.Length; i++)
            {
                try
                {
                    BookSection section = FindSection(navigationItems[i], sections);

                    bool contentisAlreadyProcessed = false;
                    ContentItem[] chapterContentItems = null;

                    // For a section converted earlier, the pair stored at 403 is used: start, and
                    // start plus length minus one. For example, 5 items at 100 are stored as [100,
                    // 104], so 4 items are copied from index 100.
                    if (contentItemsIndiciesBySectionId.ContainsKey(section.Id))
                    {
                        int startIndex = contentItemsIndiciesBySectionId[section.Id][0];
                        int count = contentItemsIndiciesBySectionId[section.Id][1] - startIndex;

                        chapterContentItems = new ContentItem[count];
                        contentItems.CopyTo(startIndex, chapterContentItems, 0, count);

                        contentisAlreadyProcessed = true;
                    }
                    else
                    {
                        ConversionProcessor2 converter = new ConversionProcessor2();
                        // Passing startingWordIndex makes item Index values continue across
                        // sections instead of restarting at zero.
                        chapterContentItems = converter.Convert(section.Body, format, startingWordIndex, processor, "", section.FilePath).ToArray();
                    }

                    // The anchor is resolved within this chapter's items, falling back to the
                    // chapter's starting word.
                    SetNavpointAnchorIndex(chapterContentItems, navigationItems[i], startingWordIndex);

                    if (!IsEmpty(chapterContentItems))
                    {
                        navigationItems[i].StartingWordIndex = chapterContentItems.First().Index;
                    }

                    // For newly converted sections, the start set just above is overwritten with
                    // the running index, and the index then advances by the number of items
                    // appended.
                    if (contentisAlreadyProcessed == false)
                    {
                        navigationItems[i].StartingWordIndex = startingWordIndex;
                        contentItems.AddRange(chapterContentItems);
                        contentItemsIndiciesBySectionId.Add(section.Id, new int[] { startingWordIndex, startingWordIndex + chapterContentItems.Count() - 1 });
                        startingWordIndex += chapterContentItems.Count();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            foreach (NavPoint nps in navigationItems)
            {
                bookmarks.Add(new BookMark
                     {
                          BookFilePath = fileName, BookmarkType = (int)BookMarkType.Chapter, Content = nps.Text, 
                          StartingWordIndex = nps.StartingWordIndex, AnchorIndex = nps.AnchorIndex 
                     });
            }
            // Old chapter bookmarks for the file are removed first, so importing the same file
            // again does not duplicate them.
            await bookmarkManager.DeleteList(BookMarkType.Chapter, fileName);
            await bookmarkManager.InsertList(bookmarks);

            BookInfoManager bookmanager = new BookInfoManager();
            BookInfo book = await bookmanager.Get(fileName);


            // Build is the value of AppUtilities.Build at import time, and the total words equal
            // the count of content items appended.
            book.Build = AppUtilities.Build;
            book.TotalWords = startingWordIndex;
            await bookmanager.Update(book);
        }

        /// <summary>
        /// An item counts as a section when any of its attributes has the Section formatting type.
        /// </summary>
        private bool IsSection(ContentItem item)
        {
            foreach (FormattingAttribute attribute in item.Attributes)
            {
                if (attribute.Type == FormattingType.Section)
                { 
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A ChildIndex of 0 or more selects that section-marked item, counting from zero, so
        /// ChildIndex 2 picks the third one. If ChildIndex is -1 or there are too few sections, the
        /// first item whose ElementId matches Anchor is used, and otherwise startWord is used.
        /// </summary>
        private void SetNavpointAnchorIndex(ContentItem[] chapterItems, NavPoint navPoint, int startWord)
        {
            int counter = 0;
            if (navPoint.ChildIndex > -1)
            {
                foreach (ContentItem item in chapterItems)
                {
                    if (IsSection(item))
                    {
                        if (counter == navPoint.ChildIndex)
                        {
                            navPoint.AnchorIndex = item.Index;
                            return;
                        }
                        counter++;
                    }
                }
            }

            var anchoredItems = chapterItems.
                                Where(item => IsElementIdEqualsAnchor(item.ElementId, navPoint.Anchor));

            if (!IsEmpty(anchoredItems))
            {
                navPoint.AnchorIndex = anchoredItems.First().Index;
            }
            else
            {
                navPoint.AnchorIndex = startWord;
            }
        }

        /// <summary>
        /// Collections, including arrays, are checked by Count, while lazy sequences such as Where
        /// results are checked with Any.
        /// </summary>
        private bool IsEmpty<T>(IEnumerable<T> list)
        {
            var coll = list as ICollection<T>;
            if (coll != null)
            {
                return coll.Count == 0;
            }
            return !list.Any();
        }

        /// <summary>
        /// Both values must be non-empty, and they are compared ignoring case.
        /// </summary>
        private bool IsElementIdEqualsAnchor(string elementId, string anchor)
        {
            if(!String.IsNullOrEmpty(elementId) && !String.IsNullOrEmpty(anchor) &&
                elementId.Equals(anchor, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Performs the same test as IsElementIdEqualsAnchor but compares case-sensitively.
        /// </summary>
        private bool IsElementIdEquealsAnchor(string elementId, string anchor)
        {
            if (!String.IsNullOrEmpty(elementId) && !String.IsNullOrEmpty(anchor) &&
                elementId.Equals(anchor))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first section whose Id equals the point's ContentSource. If none matches,
        /// the exception propagates out of ImportBook, and ImportLocalFile then reports a null
        /// book.
        /// </summary>
        private BookSection FindSection(NavPoint navPoint, BookSection[] sections)
        {
            foreach (BookSection item in sections)
            {
                if (navPoint.ContentSource.Equals(item.Id))
                {
                    return item;
                }
            }
            throw new Exception("Error while importing book to library. No bookmark correspond to the provided navPoint");
        }

        public delegate void ImportedBookHandler(BookImportManager manager, BookInfo book, bool bookAlreadyExists);
    }

}
