/*
 * Drives a book reader view built from eight StackPanels, which are registered with PageDispatcher
 * by type (First, Second or Third) and position (Current, Next or Previous) and filled by the
 * calculator from a content index. OpenBook passes the path to the calculator. When parsing
 * completes, the stored ContentSettings are applied to its processor and SetAllPagesContent lays
 * out every page, with each page's FormattingInfo feeding the page after or before it. After a
 * forward turn the panels change positions and only the newly exposed ones are laid out again.
 * Each layout stores the page's first item in local settings under a key built from the file name.
 * The owner must call SetupControl for the reader to follow the settings; unloading the control
 * removes those handlers and the keyboard and share handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Nornelin.Controls.PageFlipping;
using Nornelin.Settings;
using Nornelin.Controls.Popups.WaitScreen;
using Nornelin.Transitions;
using Reader.Shared;
using Reader.Shared.StringMeasuring;
using Reader.Functional.Processors;
using Client.ELNONIX.Objects;
using Nornelin.Events;
using System.ComponentModel;
using Reader.Shared.Utilities;
using System.IO;
using Windows.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;
using Windows.Storage;
using Nornelin.Utilities;
using System.Runtime.CompilerServices;
using Nornelin.Controls.Popups;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Markup;
using Windows.Foundation;
using Windows.UI.Xaml.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Windows.UI.Core;
using Nornelin.Controls.TextSelection;
using Nornelin.Footnotes;
using Reader.Shared.Objects;

namespace Nornelin.Controls.Curl
{
	public sealed partial class ReaderComponent : INotifyPropertyChanged
	{
        // Sizes of the curl geometry at the design size, 1000 x 500; Resize scales them.
        private double horMult = 1d;
        private double vertMult = 1d;
        private double k4 = 500;
        private double k4V = 500;
        private double integrity = 1000;
        private double shadowOnP4Width = 100;
        /// <summary>
        /// Progress of the running turn; it is set back to 0 once a turn's pages have been updated.
        /// </summary>
        private double percent;
        /// <summary>
        /// Pointer position of the last press on a line, in mainGrid coordinates; GetTouchLengthTo
        /// measures distances from this point.
        /// </summary>
        private double start;
        private double startY;
        // A turn rotates the page from 50 percent on, 350 ms (7 ms a percent) into the animation.
        private int rotationStartPercent = 50;
        private int timePeriodBeforeRotationFwd = 350;
        private int highlightStartsAt;
        private bool isMovingLeft;
        private bool isMovingRight;
        private bool isHolding;
        private bool holded;
        private bool animationAllowed;
        private bool isOriginalAspectRatio;
        private bool isSelectionEnabled;
        /// <summary>
        /// When false, KeyDownHandler ignores every key.
        /// </summary>
        private bool isKeybordEnabled = true;
        private bool isFootnoteClick;
        private bool isHighlightClick;
        private bool isDRMBook;
        private bool selectedByMouse;
        private BookRegions startRegion;
        /// <summary>
        /// Set back to null whenever the pages are laid out again or turned forward.
        /// </summary>
        private Grid currentGrid;
        private List<LineSelection> lineRects = new List<LineSelection>();
        private List<LineSelection> selectedLines = new List<LineSelection>();
        private List<int> paragrapsInSelection = new List<int>();
        private string selection;
        /// <summary>
        /// Path passed to OpenBook; it names the local-settings key and the saved file, and
        /// BookReopeningNeededHandler reopens it.
        /// </summary>
        private string filePath;
        private SelectionMenuDispatcher selectionMenuDispatcher;
        private Brush bBackColor;
        private string borderV;
        private string foreColor;
        private string gradient;
        private string lightShadowGradientColor;
        private string transparentShadowGradientColor;
        private Visibility headerIsVisible;
        private Visibility footerIsVisible;
        private Thickness footerMargin;

        /// <summary>
        /// DataContext is the control itself, so the XAML binds straight to its properties.
        /// AddPages runs before the calculator handlers are attached, so the dispatcher already
        /// knows every panel when parsing completes.
        /// </summary>
        public ReaderComponent()
        {
            this.InitializeComponent();
            DataContext = this;
            AddPages();
            calculator.ParsingCompleted += CalculatorParsingCompletedHandler;
            calculator.FootnoteActivated += FootnoteActivatedHandler;
            calculator.HighlightTap += HighlightActivatedHandler;
            calculator.PageUpdated += PageUpdatedHandler;
            // Registered with handledEventsToo set to true, so a hold is seen even when a child
            // element has already marked the event handled.
            mainGrid.AddHandler(HoldingEvent, new HoldingEventHandler(MainGridHoldingHandler), true);
            SizeChanged += SizeChangedHandler;
            // The keys turn the pages and the share charm shares the selection while the reader is
            // shown; a reader that leaves the screen lets go of the settings and events too.
            Loaded += (sender, e) =>
            {
                Window.Current.CoreWindow.KeyDown += KeyDownHandler;
                DataTransferManager.GetForCurrentView().DataRequested += ShareRequestedHandler;
            };
            Unloaded += (sender, e) =>
            {
                Window.Current.CoreWindow.KeyDown -= KeyDownHandler;
                DataTransferManager.GetForCurrentView().DataRequested -= ShareRequestedHandler;
                ReleaseControl();
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters below raise the
        /// change for themselves with no argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Occurs when the reader turns to another page, with the index just before its first item.
        /// </summary>
        public event IndexChangedHandler PageStartIndexChanged;

        /// <summary>
        /// The calculator's PageStartIndex is updated before listeners hear of the change.
        /// PageNumber is raised as well, because its value comes from calculator.LastDocumentPage.
        /// </summary>
        private void OnPageStartIndexChanged(int index)
        {
            calculator.PageStartIndex = index;
            if (PageStartIndexChanged != null)
            {
                PageStartIndexChanged(index);
            }
            OnPropertyChanged("PageNumber");
        }

        /// <summary>
        /// Opens the book at the position last read, with the reader's settings.
        /// </summary>
        public void OpenBook(string path)
        {
            // The path is kept for IndexKey and for reopening. The pages are laid out only later,
            // when the calculator raises ParsingCompleted.
            filePath = path;
            calculator.OpenBook(path);
        }

        /// <summary>
        /// Lays the pages out again so that the current page starts at the given index.
        /// </summary>
        public void GoTo(int index)
        {
            // ApplyRemainingSettings adds 1 to a page's start before using it; the index given
            // here is used as the content index as is.
            calculator.ContentIndex = index;
            SetAllPagesContent();
        }

        public FormattingProcessor FProcessor
        {
            get { return calculator.Processor; }
        }

        public string BookTitle
        {
            get { return calculator.BookInfo != null ? calculator.BookInfo.Title : ""; }
        }

        public string PageNumber
        {
            // Empty while the calculator has no processor.
            get { return FProcessor != null ? calculator.LastDocumentPage.ToString() : ""; }
        }

        public Brush BBackColor { get { return bBackColor; } set { bBackColor = value; OnPropertyChanged(); } }

        public string BorderV { get { return borderV; } set { borderV = value; OnPropertyChanged(); } }

        public string ForeColor
        {
            get { return foreColor; }
            set
            {
                foreColor = value;
                OnPropertyChanged();
                // Before a processor exists, only the bound value changes;
                // CalculatorParsingCompletedHandler later applies the stored font color to the new
                // processor.
                if (FProcessor != null)
                    ChangeFontColor(ColorConverter.HexStringToColor(value));
            }
        }

        public string Gradient { get { return gradient; } set { gradient = value; OnPropertyChanged(); } }

        public string LightShadowGradientColor { get { return lightShadowGradientColor; } set { lightShadowGradientColor = value; OnPropertyChanged(); } }

        public string TransparentShadowGradientColor { get { return transparentShadowGradientColor; } set { transparentShadowGradientColor = value; OnPropertyChanged(); } }

        public Visibility HeaderIsVisible { get { return headerIsVisible; } set { headerIsVisible = value; OnPropertyChanged(); } }

        public Visibility FooterIsVisible { get { return footerIsVisible; } set { footerIsVisible = value; OnPropertyChanged(); } }

        public Thickness FooterMargin { get { return footerMargin; } set { footerMargin = value; OnPropertyChanged(); } }

        /// <summary>
        /// The window's bounds; portrait lays out one page in them.
        /// </summary>
        private Rect WindowRect
        {
            get { return Window.Current.Bounds; }
        }

        /// <summary>
        /// The settings apply to the processor of the opened book before its first pages are laid
        /// out.
        /// </summary>
        private void CalculatorParsingCompletedHandler(object sender, EventArgs e)
        {
            // Order matters here. The font, colors, line height and alignment go to the processor
            // first, then calculator.UpdateSettings runs, and only then does SetAllPagesContent
            // lay the pages out with them. The title is announced last.
            FProcessor.LinePanelPointerPressed += LinePanelPointerPressedHandler;
            FProcessor.LinePanelPointerReleased += PointerReleasedHandler;
            ChangeFontSize(ContentSettings.Instance.FontSize);
            ChangeFontFamily(ContentSettings.Instance.FontFamily);
            ChangeFontColor(ColorConverter.HexStringToColor(ContentSettings.Instance.FontColor));
            ChangeBackColor(ContentSettings.Instance.BackgroundColor);
            ChangeLineHeight(ContentSettings.Instance.FontLineHeight);
            SetAlignment();
            calculator.UpdateSettings();
            SetAllPagesContent();
            OnPropertyChanged("BookTitle");
        }

        /// <summary>
        /// A press on a line starts where the touch is measured from.
        /// </summary>
        private void LinePanelPointerPressedHandler(object sender, PointerRoutedEventArgs e)
        {
            // The press point is kept in mainGrid coordinates, the same space GetTouchLengthTo
            // converts to before measuring.
            var point = e.GetCurrentPoint(mainGrid).Position;
            start = point.X;
            startY = point.Y;
            PointerPressedHandler(sender, e);
        }

        private double GetTouchLengthTo(Grid block, Point point)
        {
            // Distance from the press point in mainGrid coordinates: a press at (100, 200) and a
            // point that maps to (103, 204) give sqrt(9 + 16) = 5.
            var onGrid = block.TransformToVisual(mainGrid).TransformPoint(point);
            return Math.Sqrt((onGrid.X - start) * (onGrid.X - start) + (onGrid.Y - startY) * (onGrid.Y - startY));
        }

        private Point GetPointOnPage(Grid block, Point point)
        {
            // Converts a point on a line into the coordinate space of PositionReference.
            return block.TransformToVisual(PositionReference).TransformPoint(point);
        }

        private void FootnoteActivatedHandler(NoteItem footnote)
        {
            // Marks the tap as a footnote tap, then opens the footnote flyout with this single
            // note.
            isFootnoteClick = true;
            var flyout = new SettingsUIManager().ShowFootnotes() as FootnotesFlyout;
            flyout.Notes = new[] { footnote };
        }

        /// <summary>
        /// The text of a page takes the reader's context menu instead of the system's.
        /// </summary>
        private void PageUpdatedHandler(object sender, StackPanel page)
        {
            // Walks the page layout from page to Grid, to StackPanel of lines, to line Grid, to
            // TextBlock, and hooks each TextBlock found; elements at other depths are not reached.
            foreach (var block in page.Children.OfType<Grid>().SelectMany(grid => grid.Children.OfType<StackPanel>())
                .SelectMany(lines => lines.Children.OfType<Grid>()).SelectMany(line => line.Children.OfType<TextBlock>()))
            {
                block.ContextMenuOpening += ContextMenuOpeningHandler;
            }
        }

        private void KeyDownHandler(CoreWindow sender, KeyEventArgs e)
        {
            // Keys do nothing while the keyboard is turned off or while the calculator has no
            // processor.
            if (!isKeybordEnabled || FProcessor == null)
                return;
            if (e.VirtualKey == VirtualKey.Right || e.VirtualKey == VirtualKey.PageDown)
                GoToNextPage();
            else if (e.VirtualKey == VirtualKey.Left || e.VirtualKey == VirtualKey.PageUp)
                GoToPreviousPage();
        }

        private async Task WriteTextAsync(string key, string text)
        {
            // Files go to a savedFiles folder in the app's local folder, which is created on first
            // use; an existing file with the same key is overwritten.
            var folder = await ApplicationData.Current.LocalFolder.CreateFolderAsync("savedFiles", CreationCollisionOption.OpenIfExists);
            var file = await folder.CreateFileAsync(key, CreationCollisionOption.ReplaceExisting);
            await FileIO.WriteTextAsync(file, text);
        }

        public string TextForBookmark
        {
            get
            {
                // The page shown: the first in landscape, the second in portrait.
                StackPanel page = PageDispatcher.Current.GetPage<StackPanel>(IsPortrait ? PageDispatcher.PageTypes.Second : PageDispatcher.PageTypes.First,
                                                                             PageDispatcher.PagePositions.Current);
                string result = "";
                bool enough = false;
                if (page.Children.Count == 0)
                {
                    return "";
                }
                else
                {
                    // Collects the text items of the line panel, which is the last child of the
                    // page's first Grid, adding a space after each. It stops at the first item
                    // that takes the text past 150 characters, so the result can run longer: items
                    // of 100 and 60 characters give 101, then 162, and the loop stops.
                    Grid childGrid = page.Children[0] as Grid;
                    foreach (UIElement itemCtrl in (childGrid.Children[childGrid.Children.Count - 1] as StackPanel).Children)
                    {
                        foreach (UIElement tb in ((Grid)itemCtrl).Children)
                        {
                            // Every element in a line carries its ContentItem in an attached
                            // property; non-text items add nothing to the result.
                            ContentItem ci = (ContentItem)((FrameworkElement)tb).GetValue(FormattingProcessor.ContentItemProperty);
                            if (ci.ItemType == ContentType.Text)
                            {
                                result += ci.GetContent<string>() + " ";
                                if (result.Length > 150)
                                {
                                    enough = true;
                                    break;
                                }
                            }
                        }

                        // The inner break leaves only the element loop; this flag ends the line
                        // loop as well.
                        if (enough)
                        {
                            break;
                        }
                    }
                }

                // When page has no text
                if (string.IsNullOrEmpty(result.Trim()))
                {
                    // Fallback when the page has only non-text items such as images: the number
                    // of the page shown.
                    result = calculator.LastDocumentPage.ToString();
                }

                return result;
            }
        }

        /// <summary>
        /// Every handler added here is removed again in ReleaseControl, so the two lists must stay
        /// in step.
        /// </summary>
        public void SetupControl()
        {
            ContentSettings.Instance.FontSizeChanged += SettingsFontSizeChanged;
            ContentSettings.Instance.FontFamilyChanged += SettingsFontFamilyChanged;
            ContentSettings.Instance.FontLineHeightChanged += FontLineHeightChangedHandler;
            ContentSettings.Instance.SettingsSaved += SettingsSavedHandler;
            ContentSettings.Instance.BackgroundChanged += BackgroundChangedHandler;
            ContentSettings.Instance.ForegroundChanged += ForegroundChangedHandler;
            ContentSettings.Instance.GradientChanged += GradientChangedHandler;
            ContentSettings.Instance.GradientBorderChanged += GradientBorderChangedHandler;
            ContentSettings.Instance.TextAlignChanged += TextAlignmentChangedHandler;
            ContentSettings.Instance.FooterEnabledChanged += FooterEnabledChangedHandler;
            ContentSettings.Instance.HeaderEnabledChanged += HeaderEnabledChangedHandler;
            EventManager.Current.BookReopeningNeeded += BookReopeningNeededHandler;
            ContentSettings.Instance.ThirdPageTransparencyOff += ThirdPageTransparencyOffHandler;

            // Runs the handlers once so the header and footer visibility and the theme's
            // gradients match the stored settings before any change event fires.
            FooterEnabledChangedHandler(null, EventArgs.Empty);
            HeaderEnabledChangedHandler(null, EventArgs.Empty);
            GradientChangedHandler(null, EventArgs.Empty);
            GradientBorderChangedHandler(null, EventArgs.Empty);
        }

        /// <summary>
        /// Undoes SetupControl, so a reader that left the screen no longer follows the settings
        /// or reopens its book.
        /// </summary>
        private void ReleaseControl()
        {
            // A handler left out here would keep the settings singleton holding a reference to
            // this control after it unloads.
            ContentSettings.Instance.FontSizeChanged -= SettingsFontSizeChanged;
            ContentSettings.Instance.FontFamilyChanged -= SettingsFontFamilyChanged;
            ContentSettings.Instance.FontLineHeightChanged -= FontLineHeightChangedHandler;
            ContentSettings.Instance.SettingsSaved -= SettingsSavedHandler;
            ContentSettings.Instance.BackgroundChanged -= BackgroundChangedHandler;
            ContentSettings.Instance.ForegroundChanged -= ForegroundChangedHandler;
            ContentSettings.Instance.GradientChanged -= GradientChangedHandler;
            ContentSettings.Instance.GradientBorderChanged -= GradientBorderChangedHandler;
            ContentSettings.Instance.TextAlignChanged -= TextAlignmentChangedHandler;
            ContentSettings.Instance.FooterEnabledChanged -= FooterEnabledChangedHandler;
            ContentSettings.Instance.HeaderEnabledChanged -= HeaderEnabledChangedHandler;
            EventManager.Current.BookReopeningNeeded -= BookReopeningNeededHandler;
            ContentSettings.Instance.ThirdPageTransparencyOff -= ThirdPageTransparencyOffHandler;
        }

        // when 3rd page transparency was disabled in portrait mode -- need to reset 3rd page
        private void ThirdPageTransparencyOffHandler(object sender, EventArgs e)
        {
            // Only in portrait do the Third pages hold copies of the page in view; clearing both
            // Third pages removes that copy now that transparency is off.
            if (IsPortrait)
            {
                PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Current).Children.Clear();
                PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Previous).Children.Clear();
            }
        }

        private void BookReopeningNeededHandler(object sender, EventArgs e)
        {
            // Reopens from the path given to OpenBook; the relayout follows when ParsingCompleted
            // is raised again.
            calculator.OpenBook(filePath);
        }

        private void HeaderEnabledChangedHandler(object sender, EventArgs e)
        {
            HeaderIsVisible = ContentSettings.Instance.HeaderIsEnabled ? Windows.UI.Xaml.Visibility.Visible : Windows.UI.Xaml.Visibility.Collapsed;
        }

        private void FooterEnabledChangedHandler(object sender, EventArgs e)
        {
            FooterIsVisible = ContentSettings.Instance.FooterIsEnabled ? Windows.UI.Xaml.Visibility.Visible : Windows.UI.Xaml.Visibility.Collapsed;
        }

        /// <summary>
        /// Alignment changes reflow every page, behind the wait screen.
        /// </summary>
        private void TextAlignmentChangedHandler(object sender, EventArgs e)
        {
            // Unlike SettingsSavedHandler, the work runs synchronously between Show and Hide; the
            // inner braces only group it.
            WaitScreenDispatcher.Current.Show();
            {
                SetAlignment();
                ApplyRemainingSettings();
            }
            WaitScreenDispatcher.Current.Hide();
        }

        private void GradientBorderChangedHandler(object sender, EventArgs e)
        {
            BorderV = ContentSettings.Instance.GradientBorderColor;
        }

        private void GradientChangedHandler(object sender, EventArgs e)
        {
            ChangeGradientColor(ContentSettings.Instance.GradientColor);
            LightShadowGradientColor = ContentSettings.Instance.LightGradientColor;
            TransparentShadowGradientColor = ContentSettings.Instance.TransparentGradientColor;
        }

        private void ForegroundChangedHandler(object sender, EventArgs e)
        {
            ForeColor = ContentSettings.Instance.FontColor;
        }

        private void BackgroundChangedHandler(object sender, EventArgs e)
        {
            ChangeBackColor(ContentSettings.Instance.BackgroundColor);
        }

        private void FontLineHeightChangedHandler(object sender, EventArgs e)
        {
            ChangeLineHeight(ContentSettings.Instance.FontLineHeight);
        }

        private void SettingsSavedHandler(object sender, EventArgs e)
        {
            // The relayout is handed to the wait screen as its task, and that task hides the
            // screen itself once ApplyRemainingSettings returns.
            Action asyncFunc = delegate
                {
                    ApplyRemainingSettings();
                    WaitScreenDispatcher.Current.Hide();
                };

            WaitScreenDispatcher.Current.TaskToPerform = asyncFunc;
            WaitScreenDispatcher.Current.Show();
        }

        /// <summary>
        /// Lays the pages out again from the start of the page in view: First Current in landscape,
        /// Second Current in portrait. That page reports the index just before its first item, so 1
        /// is added; a start of 41 gives a content index of 42, the same value
        /// SaveCurrentIndexToLocalState stores.
        /// </summary>
        private void ApplyRemainingSettings()
        {
            calculator.UpdateSettings();
            PageDispatcher.PageTypes pageType = (IsPortrait == false)
                                                    ? PageDispatcher.PageTypes.First
                                                    : PageDispatcher.PageTypes.Second;
            // The FormattingInfo survives ClearAllPagesChildren, which removes only children, so
            // this still works after a font change has emptied the pages.
            calculator.ContentIndex =
                ((FormattingInfo) (PageDispatcher.Current.GetPage<StackPanel>(pageType,
                                                                              PageDispatcher.PagePositions.
                                                                                  Current)
                                  ).GetValue(FlippingProperties.AdditionalInfoProperty)).PageStartIndex + 1;
            SetAllPagesContent();
        }

        private void SettingsFontFamilyChanged(object sender, EventArgs e)
        {
            ChangeFontFamily(ContentSettings.Instance.FontFamily);
        }

        private void SettingsFontSizeChanged(object sender, EventArgs e)
        {
            ChangeFontSize(ContentSettings.Instance.FontSize);
        }

        private void ChangeFontSize(double fontSize)
        {
            // Pages are emptied before the new size is set, and nothing is laid out here, so they
            // stay empty until a relayout such as ApplyRemainingSettings after SettingsSaved.
            // Titles are 2 larger: a size of 18 gives 20.
            ClearAllPagesChildren();
            calculator.Processor.FontSize = fontSize;
            calculator.Processor.FontTitleSize = fontSize + 2;
        }

        private void ChangeFontColor(Windows.UI.Color color)
        {
            calculator.Processor.ForegroundColor = new SolidColorBrush(color);
        }

        private void ChangeBackColor(string color)
        {
            // The image is used only when a background image is set and the stored background
            // color is neither of the two listed. The test reads the setting rather than the color
            // argument, though both callers pass that setting; otherwise the argument becomes a
            // solid brush.
            if (!string.IsNullOrEmpty(ContentSettings.Instance.BackgroundImage) &&
                ContentSettings.Instance.BackgroundColor != "#2a2928" &&
                ContentSettings.Instance.BackgroundColor != "#000000")
            {
                // DecodePixelWidth makes the image decode at 768 pixels wide whatever its source
                // size, and UniformToFill covers the area, cropping any overflow.
                BBackColor = new ImageBrush
                    {
                        Stretch = Stretch.UniformToFill,
                        ImageSource = new BitmapImage(new Uri(ContentSettings.Instance.BackgroundImage, UriKind.RelativeOrAbsolute))
                        {
                            DecodePixelWidth = 768
                        }
                    };
            }
            else
            {
                BBackColor =
                    new SolidColorBrush(ColorConverter.HexStringToColor(color));
            }
        }

        private void ChangeGradientColor(string color)
        {
            Gradient = color;
        }

        private void ChangeLineHeight(double lineHeight)
        {
            // Only the calculator's value changes; no page is cleared or laid out here.
            calculator.LineHeight = lineHeight;
        }

        private void ChangeFontFamily(FontFamily fontFamily)
        {
            // Like ChangeFontSize, this empties the pages without laying them out again. It also
            // clears the glyph list of the shared StringMeasuringProcessor.
            ClearAllPagesChildren();
            calculator.Processor.Font = fontFamily;
            StringMeasuringProcessor.Current.ClearGlyphsList();
        }

        private void SetAlignment()
        {
            // Any setting other than justified gives left alignment.
            FProcessor.CurrentTextAlignment = ContentSettings.Instance.TextIsJustified ? TextAlignment.Justify : TextAlignment.Left;
        }

        private void ClearAllPagesChildren()
        {
            // Only the children are removed; each page keeps its attached FormattingInfo.
            foreach (StackPanel page in AllPages)
            {
                page.Children.Clear();
            }
        }

        private StackPanel[] AllPages
        {
            // Builds a new array on each access, listing all eight panels whatever their current
            // dispatcher positions.
            get { return new[] { stp1, stp2, stp3, stp1n, stp2n, stp3n, stp1p, stp2p }; }
        }

        private void AddPages()
        {
            // Replaces the dispatcher and registers the eight panels. First and Second each get
            // three slots, but Third gets only Current and Previous, with stp3n registered as
            // Third Previous; a forward turn swaps those two.
            PageDispatcher.CreateNew();
            PageDispatcher.Current.AddPage(stp1, PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Current);
            PageDispatcher.Current.AddPage(stp2, PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Current);
            PageDispatcher.Current.AddPage(stp3, PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Current);
            PageDispatcher.Current.AddPage(stp1n, PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Next);
            PageDispatcher.Current.AddPage(stp2n, PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Next);
            PageDispatcher.Current.AddPage(stp3n, PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Previous);
            PageDispatcher.Current.AddPage(stp2p, PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Previous);
            PageDispatcher.Current.AddPage(stp1p, PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Previous);

            // The clips of the Second pages are set before any page is laid out.
            ResetAllPagesClips();
        }

        private void ContextMenuOpeningHandler(object sender, ContextMenuEventArgs e)
        {
            // Handled stops the system context menu. Any exception from showing the reader's own
            // menu is swallowed, so a failed menu shows nothing.
            e.Handled = true;
            try
            {
                GetSelectionMenuDispatcher().ShowMenu();
            }
            catch { }
        }

        /// <summary>
        /// Treats the page's first child as a StackPanel and clears that inner panel.
        /// </summary>
        private void ClearPage(StackPanel page)
        {
            (page.Children[0] as StackPanel).Children.Clear();
        }

        /// <summary>
        /// Gets or sets this instance is in portrait mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is in portrait mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsPortrait { get; set; }

        /// <summary>
        /// Lays out every page from calculator.ContentIndex. In landscape, First Current starts
        /// there and Second and Third Current each continue from the FormattingInfo left on the
        /// page before. First Next copies Third Current and Second Next continues after it; Third
        /// Previous copies First Current and the Previous pages run backward from it. In portrait
        /// only the Second pages are laid out, with Third pages copied when transparency is on.
        /// </summary>
        public void SetAllPagesContent()
        {
            currentGrid = null;
            // 1st current
            StackPanel stp1c = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                          PageDispatcher.PagePositions.Current);
            if (!IsPortrait)
            {
                // Clears the FormattingInfo left from the previous layout before First Current is
                // laid out again.
                stp1c.SetValue(FlippingProperties.AdditionalInfoProperty, null);
                calculator.ChangePageContent(stp1c, LogicalDirection.Forward,
                                             new FormattingInfo
                                                 {
                                                     ContentIndex = calculator.ContentIndex,
                                                     PageStartIndex = 0
                                                 });
            }

            // 2nd current
            StackPanel stp2c = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second,
                                                                          PageDispatcher.PagePositions.Current);
            if (!IsPortrait)
            {
                // Each page continues from the FormattingInfo that the layout before it left on
                // the previous page, so the order of these calls follows the order of the pages.
                calculator.ChangePageContent(stp2c, LogicalDirection.Forward,
                                             (FormattingInfo)stp1c.GetValue(FlippingProperties.AdditionalInfoProperty));
            }
            else
            {
                calculator.ChangePageContent(stp2c, LogicalDirection.Forward,
                                             new FormattingInfo
                                                 {
                                                     ContentIndex = calculator.ContentIndex,
                                                     PageStartIndex = 0
                                                 });
            }

            // 3rd current

            StackPanel stp3c = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third,
                                                                          PageDispatcher.PagePositions.Current);
            if (!IsPortrait)
            {
                calculator.ChangePageContent(stp3c, LogicalDirection.Forward,
                                             (FormattingInfo)stp2c.GetValue(FlippingProperties.AdditionalInfoProperty));
            }
            else
                if (IsThirdPageTransparentInPortrait)
                {
                    // With the transparent third page, Third Current shows a copy of the page in
                    // view.
                    calculator.CopyPage(stp2c, stp3c);
                }

            // 1st next
            StackPanel stp1n = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                          PageDispatcher.PagePositions.Next);

            if (!IsPortrait)
            {
                // First Next is a copy of Third Current, so the next spread opens on the page that
                // follows Second Current.
                calculator.CopyPage(stp3c, stp1n);
            }

            // 2nd next
            StackPanel stp2n = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second,
                                                                          PageDispatcher.PagePositions.Next);
            if (!IsPortrait)
            {
                calculator.ChangePageContent(stp2n, LogicalDirection.Forward,
                                             (FormattingInfo)stp3c.GetValue(FlippingProperties.AdditionalInfoProperty));
            }
            else
            {
                // In portrait, Second Next and Second Previous are the pages after and before
                // Second Current.
                calculator.ChangePageContent(stp2n, LogicalDirection.Forward,
                                             (FormattingInfo)stp2c.GetValue(FlippingProperties.AdditionalInfoProperty));
            }

            // 3rd previous
            StackPanel stp3p = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third,
                                                                          PageDispatcher.PagePositions.Previous);
            if (!IsPortrait)
            {
                // Third Previous mirrors First Current.
                calculator.CopyPage(stp1c, stp3p);
            }

            // 2nd previous
            StackPanel stp2p = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second,
                                                                          PageDispatcher.PagePositions.Previous);
            if (!IsPortrait)
            {
                // Laid out backward from First Current's info, so Second Previous is the page just
                // before the spread.
                calculator.ChangePageContent(stp2p, LogicalDirection.Backward,
                                             (FormattingInfo)stp1c.GetValue(FlippingProperties.AdditionalInfoProperty));
            }
            else
            {
                calculator.ChangePageContent(stp2p, LogicalDirection.Backward,
                                             (FormattingInfo)stp2c.GetValue(FlippingProperties.AdditionalInfoProperty));
            }

            // Info of the page in view, read before the early return so that both paths save and
            // announce it.
            FormattingInfo fiCur = (!IsPortrait)
                                       ? (FormattingInfo)stp1c.GetValue(FlippingProperties.AdditionalInfoProperty)
                                       : (FormattingInfo)stp2c.GetValue(FlippingProperties.AdditionalInfoProperty);

            // In landscape, an empty Second Previous means the spread is at the book's start.
            // First Previous then has nothing to continue back from, so its layout is skipped;
            // portrait never takes this return.
            if ((!IsPortrait) && (stp2p.Children.Count == 0)) // if current page is first
            {
                // The stored index is the page's first item, the notified one the index just
                // before it, as on a page turn.
                SaveCurrentIndexToLocalState(fiCur.PageStartIndex + 1);
                OnPageStartIndexChanged(fiCur.PageStartIndex);
                return;
            }

            // 1st previous
            StackPanel stp1p = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                          PageDispatcher.PagePositions.Previous);
            if (!IsPortrait)
            {
                calculator.ChangePageContent(stp1p, LogicalDirection.Backward,
                                             (FormattingInfo)stp2p.GetValue(FlippingProperties.AdditionalInfoProperty));
            }
            else
            if (IsThirdPageTransparentInPortrait)
            {
                // In portrait with transparency, Third Previous copies Second Previous.
                calculator.CopyPage(stp2p, stp3p);
            }

            SaveCurrentIndexToLocalState(fiCur.PageStartIndex + 1);
            OnPageStartIndexChanged(fiCur.PageStartIndex);
        }

        /// <summary>
        /// Runs after a forward turn and keeps this order: rotate and refill the pages, reset
        /// percent to 0 for the next turn, place the third page, then restore the Second pages'
        /// clips.
        /// </summary>
        private void UpdatePagesAfterMovingFwd()
        {
            UpdatePageContentFwd();
            percent = 0d;
            Set3rdPagePosition();

            ResetAllPagesClips();
        }

        private void ResetAllPagesClips()
        {
            // Each Second page's parent Grid needs a Clip whose Transform is a TransformGroup with
            // a TranslateTransform at index 0 and a RotateTransform at index 1. The rotation is
            // set to 90 - Alpha, so an Alpha of 30 gives 60 degrees, and the shift is set to
            // GetG2() + 50.
            Grid p2pGrid = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second,
                                                                      PageDispatcher.PagePositions.Previous).Parent as Grid;
            Grid p2nGrid = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second,
                                                                      PageDispatcher.PagePositions.Next).Parent as Grid;
            Grid p2Grid = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second,
                                                                     PageDispatcher.PagePositions.Current).Parent as Grid;
            
            ((((p2pGrid.Clip).Transform) as TransformGroup).Children[1] as RotateTransform).Angle = (90d - Alpha);
            ((((p2pGrid.Clip).Transform) as TransformGroup).Children[0] as TranslateTransform).X = GetG2() + 50d;
            
            ((((p2nGrid.Clip).Transform) as TransformGroup).Children[1] as RotateTransform).Angle = (90d - Alpha);
            ((((p2nGrid.Clip).Transform) as TransformGroup).Children[0] as TranslateTransform).X = GetG2() + 50d;
            
            ((((p2Grid.Clip).Transform) as TransformGroup).Children[1] as RotateTransform).Angle = (90d - Alpha);
            ((((p2Grid.Clip).Transform) as TransformGroup).Children[0] as TranslateTransform).X = GetG2() + 50d;
        }

        /// <summary>
        /// Counterpart of UpdatePagesAfterMovingFwd for a backward turn, with the same order of
        /// steps.
        /// </summary>
        private void UpdatePagesAfterMovingBack()
        {
            UpdatePageContentBk();
            percent = 0d;
            Set3rdPagePosition();

            ResetAllPagesClips();
        }

        private bool IsThirdPageTransparentInPortrait
        {
            get
            {
                // True only in portrait, with HorizontalTurnstyle chosen as LandscapeTransition
                // and the portrait transparency setting on.
                return IsPortrait && ContentSettings.Instance.LandscapeTransition.Equals(PageTransitions.HorizontalTurnstyle) && ContentSettings.Instance.Use3rdPageTransparencyInPortrait;
            }
        }

        /// <summary>
        /// The local names keep each panel's position from before the turn. Within First and
        /// Second, Current moves to Previous, Next to Current and Previous to Next, while the two
        /// Third panels swap. Only the panels that become Next are laid out again, so a turn
        /// refills one or two pages rather than every page.
        /// </summary>
        private void UpdatePageContentFwd()
        {
            currentGrid = null;
            ChangeStp2ParentClip(vertMult, horMult);

            StackPanel stpt1c = null;
            StackPanel stpt1n = null;
            StackPanel stpt1p = null;

            if (!IsPortrait)
            {
                stpt1c = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                              PageDispatcher.PagePositions.Current);
                stpt1p = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                              PageDispatcher.PagePositions.Previous);
                stpt1n = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, 
                                                                              PageDispatcher.PagePositions.Next);

                // The First panels change positions only in landscape; portrait does not lay them
                // out.
                PageDispatcher.Current.SetPagePosition(stpt1c, PageDispatcher.PagePositions.Previous);
                PageDispatcher.Current.SetPagePosition(stpt1n, PageDispatcher.PagePositions.Current);
                PageDispatcher.Current.SetPagePosition(stpt1p, PageDispatcher.PagePositions.Next);
            }

            StackPanel stp2c = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second,
                                                                              PageDispatcher.PagePositions.Current);
            StackPanel stp2p = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second,
                                                                              PageDispatcher.PagePositions.Previous);
            StackPanel stp2n = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, 
                                                                              PageDispatcher.PagePositions.Next);
            PageDispatcher.Current.SetPagePosition(stp2c, PageDispatcher.PagePositions.Previous);
            PageDispatcher.Current.SetPagePosition(stp2n, PageDispatcher.PagePositions.Current);
            PageDispatcher.Current.SetPagePosition(stp2p, PageDispatcher.PagePositions.Next);

            StackPanel stpt2p = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, 
                                                                              PageDispatcher.PagePositions.Previous);
            StackPanel stpt2c = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, 
                                                                              PageDispatcher.PagePositions.Current);

            // Third has no Next slot, so its two panels just swap places.
            PageDispatcher.Current.SetPagePosition(stpt2c, PageDispatcher.PagePositions.Previous);
            PageDispatcher.Current.SetPagePosition(stpt2p, PageDispatcher.PagePositions.Current);

            if (!IsPortrait)
            {
                // Order matters here. The new First Next continues after the new Second Current
                // (old stp2n), the new Second Next continues after that, and the new Third Current
                // copies First Next, matching the layout SetAllPagesContent builds.
                calculator.ChangePageContent(stpt1p, LogicalDirection.Forward,
                                             (FormattingInfo)stp2n.GetValue(FlippingProperties.AdditionalInfoProperty));

                calculator.ChangePageContent(stp2p, LogicalDirection.Forward,
                                             (FormattingInfo)stpt1p.GetValue(FlippingProperties.AdditionalInfoProperty));

                calculator.CopyPage(stpt1p, stpt2p);
            }
            else
            {
                // In portrait the new Second Next continues after the new Second Current, and with
                // transparency the new Third Current copies the page now in view.
                calculator.ChangePageContent(stp2p, LogicalDirection.Forward,
                                             (FormattingInfo)stp2n.GetValue(FlippingProperties.AdditionalInfoProperty));

                if (IsThirdPageTransparentInPortrait)
                {
                    calculator.CopyPage(stp2n, stpt2p);
                }
            }

            // The page in view after the turn: old First Next in landscape, old Second Next in
            // portrait.
            StackPanel tmpStpC = (!IsPortrait) ? stpt1n : stp2n;
            // Stores the page's first item and notifies the index just before it.
            SaveCurrentIndexToLocalState(((FormattingInfo)(tmpStpC.GetValue(FlippingProperties.AdditionalInfoProperty))).PageStartIndex + 1);
            OnPageStartIndexChanged(((FormattingInfo)(tmpStpC.GetValue(FlippingProperties.AdditionalInfoProperty))).PageStartIndex);
        }

        #region Local state
        
        /// <summary>
        /// Built from the file name alone: a book at books/tale.epub gives index_key_tale.
        /// </summary>
        private string IndexKey
        {
            get
            {
                return "index_key_" + Path.GetFileNameWithoutExtension(filePath);
            }
        }

        public void SaveCurrentIndexToLocalState(int index)
        {
            // Stored as an int in the app's local settings, replacing any earlier value.
            ApplicationData.Current.LocalSettings.Values[IndexKey] = index;
        }

        private int GetCurrentIndexFromLocalState()
        {
            // Returns -1 when no index has been stored for this file name.
            if (ApplicationData.Current.LocalSettings.Values.ContainsKey(IndexKey))
                return (int) ApplicationData.Current.LocalSettings.Values[IndexKey];

            return -1;
        }

        #endregion
        #region File save/read

        /// <summary>
        /// Being async void, it returns to its caller at the first await. It writes the First
        /// Current page's PageStartIndex as text, without adding 1; a failed write is swallowed,
        /// and the event is still raised before the wait screen hides.
        /// </summary>
        public async void SaveCurrentIndexToFile()
        {
            WaitScreenDispatcher.Current.Show();
            {
                try
                {
                    await
                        WriteTextAsync(IndexKey,
                                               ((FormattingInfo)
                                                (PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                                            PageDispatcher.PagePositions.
                                                                                                Current).
                                                     GetValue(FlippingProperties.AdditionalInfoProperty))).PageStartIndex +
                                               "");
                }
                catch
                {
                }

                // Raised directly rather than through OnPageStartIndexChanged, so
                // calculator.PageStartIndex and PageNumber are not updated here.
                PageStartIndexChanged(
                    ((FormattingInfo)
                     (PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                 PageDispatcher.PagePositions.Current).
                          GetValue(FlippingProperties.AdditionalInfoProperty))).PageStartIndex);
            }
            WaitScreenDispatcher.Current.Hide();
        }

        /// <summary>
        /// Awaitable form without the wait screen or the catch: a failed write reaches the caller
        /// and the event is not raised. The folder is created here and again inside WriteTextAsync,
        /// which opens it if it already exists.
        /// </summary>
        public async Task SaveCurrentIndexToFileAsync()
        {
            {
                await ApplicationData.Current.LocalFolder.CreateFolderAsync("savedFiles",
                                                                            CreationCollisionOption.OpenIfExists);
                await
                    WriteTextAsync(IndexKey,
                                           ((FormattingInfo)
                                            (PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                                        PageDispatcher.PagePositions.
                                                                                            Current).
                                                 GetValue(FlippingProperties.AdditionalInfoProperty))).PageStartIndex +
                                           "");
                PageStartIndexChanged(
                    ((FormattingInfo)
                     (PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First,
                                                                 PageDispatcher.PagePositions.Current).
                          GetValue(FlippingProperties.AdditionalInfoProperty))).PageStartIndex);

            }
        }
        #endregion
    }
}
