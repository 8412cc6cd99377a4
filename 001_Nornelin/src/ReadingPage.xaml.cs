using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.AppResuming;
using Nornelin.BookContents;
using Nornelin.Bookmarks;
using Nornelin.Cache;
using Nornelin.Common;
using Nornelin.DataModel.Objects;
using Nornelin.Search;
using Nornelin.Settings;
using Nornelin.TilesAndNotifications;
using Nornelin.TTS;
using Nornelin.Utilities;
using Reader.Functional.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin
{
    /// <summary>
    /// The reading page: the page-curl reader with the book it is given (a serialized BookCover),
    /// and the book's contents, bookmarks, highlights, go-to, search, reading aloud and (for text
    /// books) encoding. The book is kept as the one the next launch reopens, and its position on
    /// its record.
    /// </summary>
    public sealed partial class ReadingPage : LayoutAwarePage, ISearchCompatible
    {
        private BookCover book;
        private int pageStartIndex;

        public ReadingPage()
        {
            this.InitializeComponent();
            reader.SetupControl();
            reader.PageStartIndexChanged += PageStartIndexChangedHandler;
        }

        public string FilePath
        {
            get { return book != null ? book.FilePath : null; }
        }

        protected override void LoadState(object navigationParameter, Dictionary<string, object> pageState)
        {
            OpenBook((BookCover)new ObjectSerializer().DeserializeParameters(navigationParameter)[0]);
        }

        public async void OpenBook(BookCover book)
        {
            this.book = book;
            // LaunchManager.OpenBook finds the cached book by its file name without extension.
            CacheManager.Current.SetCache(Path.GetFileNameWithoutExtension(FilePath));
            encodingButton.Visibility = FileUtilities.GetFormat(FilePath) == Formats.TXT ? Visibility.Visible : Visibility.Collapsed;
            reader.OpenBook(FilePath);
            // The live tile shows this book, and its collection this book with the books read
            // before it.
            var recent = (await new BookInfoManager().GetList()).Where(item => item.FilePath != FilePath)
                .OrderByDescending(item => item.LastOpened).Take(5).Select(item => item.ToBookCover());
            await new TilesManager().UpdateMainTile(book, new[] { book }.Concat(recent).ToArray());
        }

        private void SizeChangedHandler(object sender, SizeChangedEventArgs e)
        {
            reader.IsPortrait = e.NewSize.Width < e.NewSize.Height;
            // In portrait the reader lays out two pages with only its second page on screen, the
            // layout its taps, curl and clips expect.
            double width = reader.IsPortrait ? 2 * e.NewSize.Width : e.NewSize.Width;
            reader.Resize(new Size(width, e.NewSize.Height));
            if (reader.FProcessor != null)
                reader.GoTo(pageStartIndex + 1);
        }

        private async void PageStartIndexChangedHandler(int index)
        {
            pageStartIndex = index;
            var manager = new BookInfoManager();
            var bookInfo = await manager.Get(FilePath);
            if (bookInfo == null)
                return;
            // The position is the page's first item, the index the reader reopens at (the sync
            // writes it back there).
            bookInfo.CurrentPageStartsAt = index + 1;
            bookInfo.LastOpened = DateTime.Now;
            bookInfo.IsNew = false;
            await manager.Update(bookInfo);
        }

        private int ItemsCount
        {
            get { return reader.FProcessor.ContentItems.Count; }
        }

        private void BackClickHandler(object sender, RoutedEventArgs e)
        {
            GoBackOrHome();
        }

        private void LibraryClickHandler(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(LibraryPage2));
        }

        private void ContentsClickHandler(object sender, RoutedEventArgs e)
        {
            var flyout = new SettingsUIManager().ShowContents() as ContentsFlyout;
            flyout.ContentsItemSelected += reader.GoTo;
            flyout.LoadChapters(FilePath, ItemsCount);
        }

        private void BookmarksClickHandler(object sender, RoutedEventArgs e)
        {
            ShowBookmarks(BookMarkType.Bookmark);
        }

        private void HighlightsClickHandler(object sender, RoutedEventArgs e)
        {
            ShowBookmarks(BookMarkType.Highlight);
        }

        private void ShowBookmarks(BookMarkType type)
        {
            var flyout = new SettingsUIManager().ShowBookmarks() as BookmarksFlyout;
            flyout.BookmarkSelected += reader.GoTo;
            flyout.HighlightsRemoved += reader.HighlightsRemovedHandler;
            flyout.LoadBookmarks(FilePath, ItemsCount, type);
        }

        private async void AddBookmarkClickHandler(object sender, RoutedEventArgs e)
        {
            await new BookmarkManager(FilePath).Insert(new BookMark
            {
                Id = Guid.NewGuid(),
                BookFilePath = FilePath,
                BookmarkType = (int)BookMarkType.Bookmark,
                AnchorIndex = pageStartIndex + 1,
                Content = reader.TextForBookmark,
                Created = DateTimeOffset.Now,
                LocalModified = DateTime.Now,
                IsDirty = true
            });
        }

        private void GoToClickHandler(object sender, RoutedEventArgs e)
        {
            var flyout = new SettingsUIManager().ShowGoToFlyOut() as GoToFlyout;
            int lastPage = ContentNavigationUtilities.PageStartIndexToPage(ItemsCount - 1, ItemsCount);
            flyout.LastPageNumber = lastPage;
            flyout.PageNumberSelected += (s, page) => reader.GoTo(ContentNavigationUtilities.PageToIndex(page));
        }

        private async void ReadAloudClickHandler(object sender, RoutedEventArgs e)
        {
            var chapters = await new BookmarkManager(FilePath).GetBookBoundBookmarks(FilePath, BookMarkType.Chapter);
            var popup = new ReadAloudPopup();
            popup.SetContent(reader.FProcessor, chapters, pageStartIndex + 1);
            popup.SetBookInfo(book);
            popup.ChangeSize();
            popup.BookmarkActivated += (s, index) => reader.GoTo(index);
            popup.Show();
        }

        private void EncodingClickHandler(object sender, RoutedEventArgs e)
        {
            new SettingsUIManager().ShowEncodings().BookPath = FilePath;
        }

        /// <summary>
        /// A query searches the book and lists the places found; the results come off the UI
        /// thread.
        /// </summary>
        public void HandleSearch(string query)
        {
            var seeker = new SeekManager();
            seeker.ResultsFound += async (s, args) => await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                var flyout = new SettingsUIManager().ShowSearchResults() as SearchResultsFlyout;
                flyout.ResultClick += reader.GoTo;
                flyout.LoadReasults(args, ItemsCount);
            });
            seeker.Find(query, reader.FProcessor.ContentItems);
        }

        public void HandleSearchByTyping(string query)
        {
            // The book is searched when the query is submitted, not on every key.
        }
    }
}
