/*
 * Holds one book as the UI and XML storage see it: text fields, cover image, ratings, grid layout
 * hints, price, and download and import progress. Most properties write through BindableBase's
 * SetProperty, while Cost, CurrencySign, ContentType, AquiringStatus, CostDisplay, IsNew,
 * PercentRead, Categories and Version are plain and do not. The cover is kept as a path plus a
 * lazily built ImageSource, and each setter clears the other. A separate 180-pixel thumbnail is
 * loaded and released on request. The progress text is rebuilt whenever DownloadProgress is set,
 * and it reads AquiringStatus at that moment.
 */
using System;
using System.Xml.Serialization;
using Nornelin.Common;
using Nornelin.Localization;
using Nornelin.Utilities;
using Client.ELNONIX.Objects;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Reader.Shared.Objects;

namespace Nornelin.DataModel.Objects
{
    public class BookCover : BindableBase, IDataItem
    {
        private const string DEFAULT_IMAGE_PATH = "/Images/book.cover.png";
        private static readonly Uri _baseUri = new Uri("ms-appx:///");

        public delegate void BookCoverResultHandler(BookCover result);

        public delegate void BookCoverUpdateHandler(BookCoverResultHandler resultHandler, String UID);

        /// <summary>
        /// GetProgressTextLegend gives Downloading, Importing and Finished their own text, and Idle
        /// falls through to its default branch.
        /// </summary>
        public enum ImportingStatus
        {
            Idle,
            Downloading,
            Importing,
            Finished
        }

        private WriteableBitmap _picture;

        [XmlIgnore]
        public WriteableBitmap Picture
        {
            get { return _picture; }
            set { SetProperty(ref _picture, value); }
        }

        private string _author;

        public string Author
        {
            get { return _author; }
            set { SetProperty(ref _author, value); }
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _filePath;

        public string FilePath
        {
            get { return _filePath; }
            set { SetProperty(ref _filePath, value); }
        }

        private ImageSource _imageSource;

        [XmlIgnore]
        public ImageSource ImageSource
        {
            get
            {
                // Built on first read and then cached. It stays null after an ImageSource
                // assignment, because that setter clears _imagePath, until a later ImagePath
                // assignment turns the lazy build back on.
                if (_imageSource == null && _imagePath != null)
                {
                    _imageSource = new BitmapImage(new Uri(_baseUri, _imagePath));
                }

                return _imageSource;
            }
            set
            {
                // Clearing the path keeps the getter from replacing an assigned source, including
                // an assigned null, with one rebuilt from the old path.
                _imagePath = null;
                SetProperty(ref _imageSource, value);
            }
        }

        private bool _isLocal;

        public bool IsLocal
        {
            get { return _isLocal; }
            set { SetProperty(ref _isLocal, value); }
        }
        
        /// <summary>
        /// Starts at the package default cover, so a new BookCover shows that image until a path is
        /// set.
        /// </summary>
        private String _imagePath = DEFAULT_IMAGE_PATH;

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // Drops the cached source so the next ImageSource read rebuilds it from the new
                // path; no change is raised for ImageSource itself.
                _imageSource = null;
                SetProperty(ref _imagePath, value);
            }
        }

        /// <summary>
        /// Written only by LoadlocalThumbnail; UnloadLocalThumbnail changes the object it holds,
        /// not the field.
        /// </summary>
        private ImageSource _locaThumbnail;
        public ImageSource LocaThumbnail
        {
            get
            {
                return _locaThumbnail;                
            }
        }

        /// <summary>
        /// Decodes the current image at 180 pixels wide instead of full size, and raises the change
        /// for LocaThumbnail by name because that property has no setter.
        /// </summary>
        public void LoadlocalThumbnail()
        {
            // With no path, the previous thumbnail, if any, is kept and no change is raised.
            if (String.IsNullOrEmpty(_imagePath))
                return;
            _locaThumbnail = null;

            _locaThumbnail = new BitmapImage(new Uri(_baseUri, _imagePath)) { DecodePixelWidth = 180 };            

            this.OnPropertyChanged("LocaThumbnail");
        }

        /// <summary>
        /// Releases the decoded image in place by pointing the same BitmapImage at a one-pixel
        /// package image, so bindings keep the object but show one pixel. Because it is async void,
        /// callers cannot await it, and the swap finishes after the call returns. Every exception
        /// is swallowed, including when no thumbnail was loaded, and the thumbnail is then left as
        /// it was.
        /// </summary>
        public async void UnloadLocalThumbnail()
        {
            try
            {
                var file = await Windows.Storage.StorageFile.GetFileFromApplicationUriAsync(new Uri(_baseUri, "/Images/one_pix.png"));
                using (var fileStream = await file.OpenReadAsync())
                {
                    try
                    {
                      ((BitmapImage)_locaThumbnail).DecodePixelWidth = 1;
                      ((BitmapImage)_locaThumbnail).SetSource(fileStream);
                    }
                    catch (Exception e)
                    {
                        // Ignore expcetion                        
                    }
                }                                
            }
            catch (Exception exc)
            {
                // Ignore.
            }

        }

        private string _uniqueIdentifier;

        public string UniqueIdentifier
        {
            get { return _uniqueIdentifier; }
            set { SetProperty(ref _uniqueIdentifier, value); }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        private string _thumbnail;

        public string Thumbnail
        {
            get { return _thumbnail; }
            set { SetProperty(ref _thumbnail, value); }
        }

        private int _userRating;

        public int UserRating
        {
            get { return _userRating; }
            set { SetProperty(ref _userRating, value); }
        }

        private int _commonRating;

        public int CommonRating
        {
            get { return _commonRating; }
            set { SetProperty(ref _commonRating, value); }
        }

        private int _commonRatingsNumber;

        public int CommonRatingsNumber
        {
            get { return _commonRatingsNumber; }
            set { SetProperty(ref _commonRatingsNumber, value); }
        }

        private int _customRating;

        public int CustomRating
        {
            get { return _customRating; }
            set { SetProperty(ref _customRating, value); }
        }

        private int _customRatingsNumber;

        public int CustomRatingsNumber
        {
            get { return _customRatingsNumber; }
            set { SetProperty(ref _customRatingsNumber, value); }
        }

        private Status _status;

        /// <summary>
        /// XmlSerializer leaves Status out of its output when the value equals Status.Empty.
        /// </summary>
        [System.ComponentModel.DefaultValue(Status.Empty)]
        public Status Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        private bool _isHeader;

        public bool IsHeader
        {
            get { return _isHeader; }
            set { SetProperty(ref _isHeader, value); }
        }

        private FrontPageGroup _group;

        [XmlIgnore]
        public FrontPageGroup Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value); }
        }

        private int _colSpan;

        public int ColSpan
        {
            get { return _colSpan; }
            set { SetProperty(ref _colSpan, value); }
        }

        private int _rowSpan;

        public int RowSpan
        {
            get { return _rowSpan; }
            set { SetProperty(ref _rowSpan, value); }
        }

        private string _customActionId;
        public string CustomActionId
        {
            get { return _customActionId; }
            set { SetProperty(ref _customActionId, value); }
        }
        /// <summary>
        /// DataExtensions.ApplyCustomTemplate sets this to the no-image template for covers whose
        /// image comes from the app package.
        /// </summary>
        private DataTemplate _customTemplate;
        [XmlIgnore]
        public DataTemplate CustomTemplate
        {
            get { return _customTemplate; }
            set { SetProperty(ref _customTemplate, value); }
        }

        /// <summary>
        /// Both alignments start at Stretch, not Left or Top, which are the enums' zero values.
        /// </summary>
        private HorizontalAlignment _horizontalAlignement = HorizontalAlignment.Stretch;

        [XmlIgnore]
        public HorizontalAlignment HorizontalAlignment
        {
            get { return _horizontalAlignement; }
            set { SetProperty(ref _horizontalAlignement, value); }
        }

        private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;

        [XmlIgnore]
        public VerticalAlignment VerticalAlignment
        {
            get { return _verticalAlignment; }
            set { SetProperty(ref _verticalAlignment, value); }
        }

        [XmlIgnore]
        public BookCoverUpdateHandler UpdateHandler { get; set; }

        /// <summary>
        /// Numeric value of book cost.
        /// Currency is setting up in CurrencySign property.
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// Currency for Cost property value.
        /// </summary>
        public string CurrencySign { get; set; }
        /// <summary>
        /// Type of content which is assigned to the cover 
        /// </summary>        
        private StoreContentType contentType = StoreContentType.Unknown;
        public StoreContentType ContentType { get { return contentType; } set { contentType = value; } }

        /// <summary>
        /// Progress of downloading and importing.
        /// </summary>
        private double downloadProgress;
        public double DownloadProgress
        {
            get { return downloadProgress; }
            set
            {
                SetProperty(ref downloadProgress, value);
                // Set AquiringStatus before the progress value, because the text uses the status
                // at this moment, and changing the status alone leaves the text stale. For
                // example, Downloading with 42 gives the localized downloading word followed by
                // "... 42%".
                DownloadProgressText = GetProgressTextLegend(value);
            }
        }

        /// <summary>
        /// Lnegend for Download progress. Expained with what is doing a process now: Downloading or Importing.
        /// </summary>
        private string downloadProgressText;
        public string DownloadProgressText
        {
            get { return downloadProgressText; }
            set { SetProperty(ref downloadProgressText, value); }
        }

        /// <summary>
        /// The number is appended with default double formatting under the current culture, so 42.5
        /// shows as "42.5" or "42,5" and is not rounded. Finished ignores the number.
        /// </summary>
        private string GetProgressTextLegend(double progress)
        {
            switch (AquiringStatus)
            {
                case ImportingStatus.Downloading:
                    return AppResourceManager.Current.GetString("BookCover_Progress_Downloading") + "... " + progress + "%";
                case ImportingStatus.Importing:
                    return AppResourceManager.Current.GetString("BookCover_Progress_Importing") + "... " + progress + "%";
                case ImportingStatus.Finished:
                    return AppResourceManager.Current.GetString("BookCover_Progress_InLibrary");
            }

            return AppResourceManager.Current.GetString("BookCover_Progress_Idle");
        }

        /// <summary>
        /// Current status of Downloading. Can be: Idle, Downloading, Importing, Finished
        /// </summary>
        private ImportingStatus aquiringStatus = ImportingStatus.Idle;
        /// <summary>
        /// Raises nothing and does not refresh DownloadProgressText; the next DownloadProgress
        /// assignment picks up the new status.
        /// </summary>
        public ImportingStatus AquiringStatus
        {
            get { return aquiringStatus; }
            set { aquiringStatus = value; }
        }

        /// <summary>
        /// Current value of book cost with currency sign.
        /// </summary>
        private string costDisplay;
        public string CostDisplay
        {
            get
            {
                return costDisplay;
            }
            set
            {
                costDisplay = value;
                // Only the exact lowercase "free" is swapped for the localized word; "Free",
                // "FREE" or null are stored as given.
                if ("free".Equals(costDisplay))
                {
                    costDisplay = AppResourceManager.Current.GetString("BookCover_Free");
                }
            }
        }

        /// <summary>
        /// Raised then import process is completed. Book should appears in local storage.
        /// </summary>        
        public event EventHandler ImportCompleted;

        /// <summary>
        /// Raises ImportCompleted with this cover as sender; with no subscribers it does nothing.
        /// </summary>
        public void OnImportCompleted()
        {
            if (ImportCompleted != null)
            {
                ImportCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised if import of the book which is already in library is initiated.
        /// </summary>
        public event EventHandler DuplicateBookFound;

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot make it null.
        /// </summary>
        public virtual void OnDuplicateBookFound()
        {
            var handler = DuplicateBookFound;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public bool IsNew { get; set; }

        /// <summary>
        /// Derived from IsNew on each read. IsNew's setter raises no change, so a binding shows the
        /// value it read when it was evaluated.
        /// </summary>
        [XmlIgnore]
        public Visibility IsNewLabelVisible
        {
            get
            {
                if (IsNew) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// ToBookCover fills this as a whole percent, truncated from the reading position.
        /// </summary>
        public int PercentRead { get; set; }

        private bool synchronizationEnabled;
        public bool SynchronizationEnabled
        {
            get { return synchronizationEnabled; }
            set { SetProperty(ref synchronizationEnabled, value); }
        }

        public BookMark[] NornelinDownloadedBookmarks;

        /// <summary>
        /// Starts as an empty array so readers can enumerate it without a null check; the setter
        /// accepts any value, null included, and raises no change.
        /// </summary>
        private CategorySubset[] _categories = new CategorySubset[0];

        public CategorySubset[] Categories
        {
            get { return _categories;}
            set { _categories = value; }
        }

        public Guid? Version { get; set; }

        public BookInfo NornelinDownloadData { get; set; }
    }
}
