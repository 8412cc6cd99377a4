using System;
using Reader.Shared;
using SQLite;
using System.Collections.Generic;
using Synchronization.Objects;
using System.Linq;
using Reader.Shared.Objects;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Client.ELNONIX.Objects
{
    /// <summary>
    /// Book record kept in SQLite and exchanged in XML; fields marked Ignore are not stored in the
    /// table.
    /// </summary>
    public class BookInfo : IBookInfo
    {
        private StoreContentType _contentType;
        /// <summary>
        /// A book counts as local until told otherwise.
        /// </summary>
        private bool _isLocal = true;
        /// <summary>
        /// Starts as an empty array so Categories is never null on a new instance.
        /// </summary>
        private CategorySubset[] _categories = new CategorySubset[] { };
        #region constructors

        /// <summary>
        /// Each new instance gets a fresh GUID string as its primary key, so two books never share
        /// a key unless it is assigned later.
        /// </summary>
        public BookInfo()
        {
            this.DbKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Builds the copy through CopyPropertiesFrom; DbKey is not generated here, so the key is
        /// whatever that copy sets.
        /// </summary>
        public BookInfo(BookInfo copyFrom)
        {
            this.CopyPropertiesFrom(copyFrom );
        }
        #endregion
        /// <summary>
        ///Using for persisting data - unique identifier(using for SQLite)
        /// </summary>
        [MaxLength(255)]
        [PrimaryKey]
        public string DbKey { get; set; }

        #region self-generated properties

        [MaxLength(500)]
        /// <summary>
        /// full file path on the device, using wich the book can be opened, for instance.x_tools_path\book1.x_sapi_ext
        /// </summary>
        public string FilePath { get; set; }

      

        /// <summary>
        /// The current book page by word count limit
        /// </summary>
        public int CurrentPageStartsAt { get; set; }
        /// <summary>
        /// The total amount of words in a book by word count limit
        /// </summary>
        public int TotalWords { get; set; }
        #endregion

        #region properties copied from parser

        /// The value to provided for the name in the title_text field of the book.
        [MaxLength(500)]
        public string Title { get; set; }

        [MaxLength(500)]
        /// The value to provided for the name in the author_text field of the book.  Can be
        /// one or more authors, usually separated by commas (or the "and" keyword, for instance).
        public string Author { get; set; }

        [MaxLength(2000)]
        /// The value to provided for the value in the description_text field of the book.
        public string Description { get; set; }

        /// The base64 encoded data representing the picture.
        [Ignore]
        public string Thumbnail { get; set; }

        /// The picture file path
        [MaxLength(500)]
        public string TitleImagePath { get; set; }

        /// The date and time when the book was last opened.
        public DateTime LastOpened { get; set; }
        /// A unique identifier for the book, which can be used to request the
        /// file when using the Migrate interface method at a later time.
        [MaxLength(250)]
        public string UID { get; set; }
        /// User rating ofcourse
        public int UserRating { get; set; }
        [Ignore]
        public int CommonRating { get; set; }
        [Ignore]
        public int CommonRatingsNumber { get; set; }

        [Ignore]
        public int CustomRating { get; set; }
        [Ignore]
        public int CustomRatingsNumber { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Format: <version> <date> <miscellaneous info>
        /// </summary>
        [MaxLength(200)]
        public string Build { get; set; }
        public bool IsNew { get; set; }

        [Ignore]
        public Genre[] Genres { get; set; }



        #endregion

        #region IBookInfo Members

        public bool IsLocal
        {
            get { return _isLocal; }
            set { _isLocal = value; }
        }


        /// <summary>
        /// ContentType
        /// </summary>
        public StoreContentType ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }
        /// <summary>
        /// Synchronization enabled or disabled
        /// </summary>
        public bool SynchronizationEnabled { get; set; }

        #endregion

        #region ICategorySubset Members

        [Ignore]
        public CategorySubset[] Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        /// <summary>
        /// Interface view over the same backing array; it is left out of XML so categories are
        /// serialized once, through Categories.
        /// </summary>
        [Ignore]
        [XmlIgnore]
        public ICategorySubset[] SCategories
        {
            get
            {
                // Returns a new array each time, so changing its length does not change the book's
                // categories.
                return CastToICategorySubsetList (_categories );
            }
            set
            {
                // A null value becomes an empty array; each item is rebuilt as a CategorySubset
                // carrying only Id and SKind.
                _categories = CastToCategorySubsetList (value);
            }
        }
        /// <summary>
        /// Copies only Id and SKind, so DbKey and BookIndex are not carried over and each copy gets
        /// a new DbKey.
        /// </summary>
        private CategorySubset[] CastToCategorySubsetList(IEnumerable<ICategorySubset> items)
        {
            var categories = new List<CategorySubset>();

            if (items == null) return categories.ToArray ();

            // Example: two items in give two new CategorySubset objects with the same Id and SKind
            // values.
            categories.AddRange(items.Select(item => new CategorySubset {Id = item.Id, SKind = item.SKind}));
            return categories.ToArray();
        }
        private ICategorySubset[] CastToICategorySubsetList(IEnumerable<CategorySubset> items)
        {
            var categories = new List<ICategorySubset>();

            // Null input gives an empty array, not null.
            if (items == null) return categories.ToArray();
            categories.AddRange(items);
            return categories.ToArray();
        }
        #endregion

        /// <summary>
        /// DefaultValue tells XmlSerializer to leave the element out when the value is "UTF-8"; the
        /// property itself is not set to that value.
        /// </summary>
        [DefaultValue("UTF-8")]
        public string Encoding { get; set; }
    }
    /// <summary>
    /// XML root for a list of books.
    /// </summary>
    [XmlRootAttribute("BookInfoItems")]
    public class BookInfoCollection : List<BookInfo>
    {
    }

}
