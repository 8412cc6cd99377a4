using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Nornelin.Api.Client.Synchorinization;

namespace Synchronization.Objects
{
    /// <summary>
    /// The synchronization record of a book, kept in sync_books.xml. The members typed by the
    /// sync interfaces are not serialized; the concrete ones beside them are.
    /// </summary>
    public class SyncBook : ILocalBook
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string DownloadUrl { get; set; }
        public string FilePath { get; set; }
        public bool SynchronizationEnabled { get; set; }
        public DateTimeOffset? OpenedUtc { get; set; }
        public bool IsDirty { get; set; }
        public bool IsDeleted { get; set; }
        public DateTimeOffset? LocalModifiedUtc { get; set; }
        public Guid? Version { get; set; }
        public DateTimeOffset? CreatedUtc { get; set; }
        public DateTimeOffset? ModifiedUtc { get; set; }

        public SyncPosition Position { get; set; }

        ILocalPosition ILocalBook.Position
        {
            get { return Position; }
        }

        [XmlIgnore]
        public List<ILocalBookmark> Bookmarks { get; set; }

        IReadOnlyCollection<ILocalBookmark> ILocalBook.Bookmarks
        {
            get { return Bookmarks; }
        }

        [XmlArray("Bookmarks")]
        public SyncBookmark[] SBookmarks
        {
            get { return Bookmarks == null ? null : Bookmarks.Cast<SyncBookmark>().ToArray(); }
            set { Bookmarks = value == null ? null : value.Cast<ILocalBookmark>().ToList(); }
        }

        /// <summary>
        /// Never null; empty when the book is in no category.
        /// </summary>
        [XmlArray("Categories")]
        public List<SyncCategoryDescriptor> SCategories { get; set; } = new List<SyncCategoryDescriptor>();

        /// <summary>
        /// Null when the book is in no category.
        /// </summary>
        [XmlIgnore]
        public IReadOnlyCollection<ILocalCategoryDescriptor> Categories
        {
            get { return SCategories.Count == 0 ? null : SCategories; }
        }

        public void SetCategories(IEnumerable<ILocalCategoryDescriptor> categories)
        {
            SCategories = categories == null
                ? new List<SyncCategoryDescriptor>()
                : categories.Select(category => new SyncCategoryDescriptor { Type = category.Type, Id = category.Id }).ToList();
        }
    }

    [XmlRoot("SyncBooks")]
    public class SyncBookCollection : List<SyncBook>
    {
    }
}
