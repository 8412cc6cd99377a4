using Nornelin.AppResuming;
using Nornelin.Cache;
using Nornelin.Common;
using Nornelin.DataModel.Objects;
using System.Collections.Generic;
using System.IO;

namespace Nornelin
{
    /// <summary>
    /// The reading page: opens the book it is given (a serialized BookCover) and keeps it as the
    /// book that the next launch reopens.
    /// </summary>
    public sealed partial class ReadingPage : LayoutAwarePage
    {
        public ReadingPage()
        {
            this.InitializeComponent();
        }

        public string FilePath { get; private set; }

        protected override void LoadState(object navigationParameter, Dictionary<string, object> pageState)
        {
            OpenBook((BookCover)new ObjectSerializer().DeserializeParameters(navigationParameter)[0]);
        }

        public void OpenBook(BookCover book)
        {
            FilePath = book.FilePath;
            // LaunchManager.OpenBook finds the cached book by its file name without extension.
            CacheManager.Current.SetCache(Path.GetFileNameWithoutExtension(FilePath));
        }
    }
}
