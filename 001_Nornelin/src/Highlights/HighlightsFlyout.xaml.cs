using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Nornelin.Common;
using Nornelin.InAppPurchases;
using Nornelin.Localization;
using Nornelin.Settings;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Shared.Utilities;
using SynchronizationBookMark = Synchronization.Objects.IBookMark;

namespace Nornelin.Highlights
{
    /// <summary>
    /// Flyout for adding, editing and deleting a highlight
    /// and its note.
    /// </summary>
    public sealed partial class HighlightsFlyout : LayoutAwarePage, System.ComponentModel.INotifyPropertyChanged
    {
        public HighlightsFlyout()
        {
            InitializeComponent();
            Loaded += LoadedHandler;
            SizeChanged += SizeChangedHandler;
            InputPane.GetForCurrentView().Showing += InputShowingHandler;
            InputPane.GetForCurrentView().Hiding += InputHidingHandler;
        }

        private InputPane inputPane;
        private HighlightVisual existingVisual;
        private String note;
        private String selectedText;
        private List<RColor> _highlightColors;
        private Boolean changesAreDone;

        /// <summary>
        /// Delegate that is satisfied by the 
        /// <see cref="HighlightAdded"/> event handler.
        /// </summary>
        /// <param name="highlightedBlocks">
        /// Refence to text blocks that contain highlight markup and
        /// therefore need to be reloaded in order to reflect the
        /// newly made highlight.
        /// </param>
        /// <param name="highlightData"></param>
        public delegate void HighlightInfoHandler(List<TextBlock> highlightedBlocks, BookMark highlightData);

        #region Event handlers
        /// <summary>
        /// Resizes the scroller back to a height below the 
        /// button panel when the input pane hides.
        /// </summary>
        private void InputHidingHandler(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            var coreWindow = Windows.UI.Xaml.Window.Current.CoreWindow;

            Windows.Foundation.Rect bounds = coreWindow.Bounds;

            // The scroller keeps 80 pixels free at the bottom, so a window 768 high gives 688.
            scroller.Height = bounds.Height - 80;
        }

        /// <summary>
        /// Resizes the scrollviewer such that all input is
        /// visible on the screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void InputShowingHandler(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            // A top of 0 means the pane covers nothing from above, so the height is left
            // unchanged. For example, a pane whose top is at 500 gives a scroller height of 420.
            double occludedTop = args.OccludedRect.Top;
            if (occludedTop > 0)
            {
                scroller.Height = occludedTop - 80;
            }
        }

        /// <summary>
        /// Sets the right highlight color etc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadedHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            var color = ExistingVisual != null
                ? ExistingVisual.Color
                : ContentSettings.Instance.HighlightColor;
            // The initial colour is set before SelectionChanged is subscribed below, so loading
            // neither shows a purchase offer nor counts as a change.
            this.SetSelectedColor(color);
            // The flyout must be hosted directly in a Popup; any other parent makes this line
            // throw.
            Popup me = this.Parent as Popup;
            me.Closed += this.PopupClosedHandler;
            highlightColorPicker.SelectionChanged += HighlightColorPickerSelectionChangedHandler;
        }

        private void HighlightColorPickerSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            // Index 0, the first colour, needs no purchase, and -1 means nothing is selected.
            // Declining the offer resets to 0, which raises this handler again and lands here, so
            // a declined offer still counts as a change.
            if (highlightColorPicker.SelectedIndex <= 0)
            {
                this.changesAreDone = true;
                return;
            }
            // The selection is already applied, so accepting only marks the flyout as changed.
            Action doAccept = () =>
            {
                this.changesAreDone = true;
            };
            Action doDecline = () =>
            {
                // Reset back to the default choice
                highlightColorPicker.SelectedIndex = 0;
            };
            var item = InAppItemsManager.Current.GetItemById("Highlights");
            // Unknown purchase state is treated like NotPurchased, so the offer is shown whenever
            // ownership cannot be confirmed.
            if (item.PurchaseState == InAppItem.State.NotPurchased ||
                item.PurchaseState == InAppItem.State.Unknown)
            {
                InAppManager.Current.ShowCombinedPurchaseOffer("Highlights", doAccept, doDecline);
            }
            else
            {
                doAccept();
            }
        }

        private void PopupClosedHandler(object sender, Object e)
        {
            // Input is switched off and straight back on before listeners hear ScreenHidden. Keep
            // the two lines together so the window is never left with input disabled.
            Windows.UI.Xaml.Window.Current.CoreWindow.IsInputEnabled = false;
            Windows.UI.Xaml.Window.Current.CoreWindow.IsInputEnabled = true;
            this.OnScreenHidden();
        }
        #endregion


        #region Public properties
        /// <summary>
        /// Sets some settings if the selected content is an existing anchor. 
        /// In that case you don't need to worry anymore about databinding.
        /// </summary>
        public HighlightVisual ExistingVisual
        {
            get
            {
                return existingVisual;
            }
            set
            {
                existingVisual = value;
                // This blocks until the lookup finishes. The value must not be null, and a stored
                // highlight must exist at its anchor index; otherwise the lines below throw.
                BookMark foundHighlight = AsyncUtilities
                    .RunSync(() => this.GetHighlight(existingVisual.AnchorIndex));
                this.HighlightStartsAt = existingVisual.AnchorIndex;
                this.SelectedText = foundHighlight.Content;
                this.Note = foundHighlight.Note;
                // DeleteIsEnabled depends on ExistingVisual, so the Delete button binding is told
                // to re-read it.
                OnPropertyChanged(nameof(DeleteIsEnabled));
            }
        }

        /// <summary>
        /// Gets true if the current highlight data is an
        /// existingVisual anchor.
        /// </summary>
        /// <remarks>
        /// Initially implemented for XAML visibility databinding
        /// for the Delete button <see cref="buttonDelete"/>.
        /// </remarks>
        public Boolean DeleteIsEnabled
        {
            get
            {
                if (ExistingVisual != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Get/sets the note text.
        /// </summary>
        public String Note {
            get
            {
                return this.note;
            }
            set
            {
                this.note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        public String SelectedText {
            get
            {
                return this.selectedText;
            }
            set
            {
                this.selectedText = value;
                OnPropertyChanged(nameof(SelectedText));
            }
        }

        /// <summary>
        /// Gets/sets the start of the highlighted text (i.e. the 
        /// number of the first character in the highlight).
        /// </summary>
        public Int32 HighlightStartsAt { get; set; }
        #endregion

        /// <summary>
        /// Helper method that retrieves a highlight using the
        /// specified start and end coordinates.
        /// </summary>
        private async Task<BookMark> GetHighlight(int anchorIndex)
        {
            // Highlights are found by start position alone, so the same index is passed as both
            // start and end.
            var highlight = await new BookmarkManager(this.BookPath).Get(
                                    BookPath,
                                    BookMarkType.Highlight,
                                    anchorIndex,
                                    anchorIndex);

            return highlight;
        }

        /// <summary>
        /// Gets/sets the book path.
        /// </summary>
        public String BookPath { get; set; }

        /// <summary>
        /// Selects the right color for the color combobox.
        /// </summary>
        /// <param name="color">
        /// RGB code of the color to display.
        /// </param>
        private void SetSelectedColor(String color)
        {
            this.highlightColorPicker.SelectedItem = GetSelectedColor(color);
        }

        /// <summary>
        /// Returns the right array item given the specified
        /// color code.
        /// </summary>
        /// <param name="rgb"></param>
        /// <returns></returns>
        private RColor GetSelectedColor(String rgb)
        {
            var colors = HighlightColors
                            .Where(color => color.RGB.Equals(rgb, StringComparison.OrdinalIgnoreCase));
            // The match ignores case, so "#FFE400" selects yellow. An unknown code falls back to
            // the first colour.
            if (colors.Count() > 0)
            {
                return colors.First();
            }
            return HighlightColors.First();
        }

        /// <summary>
        /// Returns an array of color choices.
        /// Localized.
        /// </summary>
        public List<RColor> HighlightColors
        {
            get
            {
                // The list is built once per flyout, and the names are localized when it is first
                // read.
                if (this._highlightColors == null)
                {
                    _highlightColors = new List<RColor>()
                    {
                        new RColor()
                        {
                            Name = AppResourceManager.Current.GetString("HighlightsFlyout_GrayColor"),
                            RGB = "#a4a4a4"
                        },
                        new RColor()
                        {
                            Name = AppResourceManager.Current.GetString("HighlightsFlyout_VioletColor"),
                            RGB = "#c600ff"
                        },
                        new RColor()
                        {
                            Name = AppResourceManager.Current.GetString("HighlightsFlyout_PinkColor"),
                            RGB = "#ff0066"
                        },
                        new RColor()
                        {
                            Name = AppResourceManager.Current.GetString("HighlightsFlyout_BlueColor"),
                            RGB = "#005aff"
                        },
                        new RColor()
                        {
                            Name = AppResourceManager.Current.GetString("HighlightsFlyout_LimeColor"),
                            RGB = "#54ff00"
                        },
                        new RColor()
                        {
                            Name = AppResourceManager.Current.GetString("HighlightsFlyout_YellowColor"),
                            RGB = "#ffe400"
                        }
                    };
                }
                return this._highlightColors;
            }
        }

        #region INotifyPropertyChanged members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Boilerplate
        protected override void LoadState(Object navigationParameter,
                 Dictionary<string, object> pageState)
        {
        }

        protected override void SaveState(Dictionary<string, object> pageState)
        {
        }
        #endregion

        /// <summary>
        /// Raised when a highlight has been updated. This can be
        /// the color and/or note.
        /// </summary>
        /// <remarks>
        /// Can be used for any interested parties to refresh their
        /// internal view.
        /// </remarks>
        public event EventHandler<HighlightVisual> HighlightUpdated;

        private void OnHighlightUpdated(HighlightVisual sender)
        {
            if (HighlightUpdated != null)
            {
                HighlightUpdated(this, sender);
            }
        }

        /// <summary>
        /// Raised whenever a highlight has been added to the system.
        /// </summary>
        /// <param name="highlightData">
        /// Holds the bookmark information created for this
        /// new highlight
        /// </param>
        public event HighlightInfoHandler HighlightAdded;

        /// <summary>
        /// Invokes the HighlightAdded event.
        /// </summary>
        private void OnHihghlightAdded(List<TextBlock> highlightedBlocks, BookMark highlightData)
        {
            if (HighlightAdded != null)
            {
                // This event passes no sender, only the blocks to reload and the new bookmark.
                HighlightAdded(highlightedBlocks, highlightData);
            }
        }

        /// <summary>
        /// Hides the flyout panel but not the 
        /// popup itself.
        /// </summary>
        public void Hide()
        {
            Popup popup = this.Parent as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Gets/sets the list of highlighted text blocks that
        /// must be refreshed.
        /// </summary>
        public List<TextBlock> HighlightedBlocks { get; set; }

        /// <summary>
        /// Updates the existing highlight, or adds a new
        /// highlight if there isn't one.
        /// Hides the popup afterwards.
        ///
        /// </summary>
        private async void DoneClickHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // Update the newly selected color
            ContentSettings.Instance.HighlightColor = (this.highlightColorPicker.SelectedItem as RColor).RGB;
            // Gather the new data
            BookMark bm = new BookMark()
            {
                Id = Guid.NewGuid(),
                BookFilePath = this.BookPath,
                BookmarkType = (Int32)BookMarkType.Highlight,
                AnchorIndex = this.HighlightStartsAt > -1 ? this.HighlightStartsAt : 0,
                Content = this.SelectedText,
                Note = this.Note,
                Color = ContentSettings.Instance.HighlightColor,
                Created = DateTimeOffset.Now,
                LocalModified = DateTime.Now,  // so that it is up-to-date BEFORE web sync
                IsDirty = true
            };
            var highlightManager = new BookmarkManager(bm.BookFilePath);
            // The record is matched by anchor, not by Id. The new Guid in bm is only kept when
            // nothing is stored at this anchor yet.
            BookMark foundHighlight = await this.GetHighlight(bm.AnchorIndex);
            if (foundHighlight == null)
            {
                // Insert new record
                await highlightManager.Insert(bm);
                // Notify clients the list of highlights need a refresh
                // for these text blocks
                OnHihghlightAdded(this.HighlightedBlocks, bm);
            }
            else
            {
                // Only two properties can be updated: Note and Color
                foundHighlight.Note = bm.Note;
                // Content, Created and Id of the stored highlight stay as they were.
                foundHighlight.Color = bm.Color;
                foundHighlight.LocalModified = DateTime.Now;  // so that it is up-to-date BEFORE web sync
                foundHighlight.IsDirty = true;
                await highlightManager.Update(foundHighlight);
                // HighlightVisual and its TextBlock know the anchor so the update is enough
                if (ExistingVisual != null)
                {
                    ExistingVisual.Color = ContentSettings.Instance.HighlightColor;
                    OnHighlightUpdated(ExistingVisual);
                }
            };
            // Closing the popup raises its Closed event, which leads to PopupClosedHandler and
            // ScreenHidden.
            Hide();
        }
        #region Delegates
        /// <summary>
        /// Invokes the HighlightDeleted event.
        /// </summary>
        private void OnHighlightDeleted(HighlightVisual sender)
        {
            if (HighlightDeleted != null)
            {
                HighlightDeleted(this, sender);
            }
        }
        #endregion

        /// <summary>
        /// Delegate listening to when a highlight gets deleted.
        /// </summary>
        public event EventHandler<HighlightVisual> HighlightDeleted;

        /// <summary>
        /// Calls the delegate referenced by <see cref="ScreenHidden"/>.
        /// </summary>
        private void OnScreenHidden()
        {
            if (ScreenHidden != null)
            {
                ScreenHidden(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised whenever this element is hidden. Useful
        /// for unwiring (and redoing upon opening) in the
        /// caller.
        /// </summary>
        public event EventHandler ScreenHidden;

        /// <summary>
        /// Shows the confirmation if needed, otherwise hides the flyout.
        /// </summary>
        private void BackClickedHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            if (this.MustShowConfirmation)
            {
                // The Yes button in the confirmation box saves through DoneClickHandler; No closes
                // without saving.
                showConfirmationAnimation.Begin();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Gets if a confirmation needs to be shown before leaving
        /// this page.
        /// </summary>
        private Boolean MustShowConfirmation
        {
            get
            {
                // A new highlight always asks before leaving. An existing one asks only after a
                // colour pick or a key press in the note.
                if (ExistingVisual == null)
                    return true;
                if (ExistingVisual != null && changesAreDone == true)
                    return true;
                return false;
            }
        }

        private void ConfirmationNoHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            Hide();
        }

        private async void DeleteClickHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            Boolean? result = null;
            var messageDialog = new Windows.UI.Popups.MessageDialog(
                                        AppResourceManager.Current.GetString("HighlightsFlyout_DeleteMessage"),
                                        AppResourceManager.Current.GetString("HighlightsFlyout_DeleteHeader"));
            // Index 1 is the No command, so Enter keeps the highlight. If the dialog closes
            // without either command, result stays null and nothing is deleted.
            messageDialog.DefaultCommandIndex = 1;

            messageDialog.Commands.Add(
                new Windows.UI.Popups.UICommand(
                    AppResourceManager.Current.GetString("Dialog_Yes"),
                    cmd => { result = true; }));
            messageDialog.Commands.Add(
                new Windows.UI.Popups.UICommand(
                    AppResourceManager.Current.GetString("Dialog_No"),
                    cmd => { result = false; }));

            await messageDialog.ShowAsync();
            if (result == true)
            {
                var mgr = new BookmarkManager(this.BookPath);
                // The record is read again by HighlightStartsAt, which the ExistingVisual setter
                // has set. Delete is only enabled while ExistingVisual is set.
                BookMark existing = await GetHighlight(this.HighlightStartsAt);

                await mgr.Delete(existing);

                this.OnHighlightDeleted(this.ExistingVisual);
                this.Hide();
            }
        }

        private void NoteKeyUpHandler(object sender, KeyRoutedEventArgs e)
        {
            // Any key counts as a change, including keys that do not edit the text.
            this.changesAreDone = true;
        }

        #region Scroll while typing
        private async void NoteGotFocusHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            Action keepFocusInNote = () =>
            {
                (sender as TextBox).Focus(Windows.UI.Xaml.FocusState.Pointer);
            };
            Action setFocusInHighlightColorPicker = () =>
            {
                this.highlightColorPicker.Focus(Windows.UI.Xaml.FocusState.Pointer);
            };
            // Ensures in-app purchase offer is handled
            var item = InAppItemsManager.Current.GetItemById("Notes");
            if (item.PurchaseState == InAppItem.State.NotPurchased ||
                item.PurchaseState == InAppItem.State.Unknown)
            {
                // Focus leaves the note before the offer opens. Accepting puts it back, which
                // raises this handler again, and declining leaves it on the colour picker.
                this.highlightColorPicker.Focus(Windows.UI.Xaml.FocusState.Pointer);
                InAppManager.Current.ShowCombinedPurchaseOffer(
                    "Notes",
                    keepFocusInNote,
                    setFocusInHighlightColorPicker);
            }
            else
            {
                // The offset is measured after a 300 ms wait rather than straight away. The -5
                // leaves a 5 pixel gap above the note box at the top of the scroller.
                await Task.Delay(300);
                this.scroller.ScrollToVerticalOffset(
                        (sender as TextBox).TransformToVisual(this.LayoutRoot)
                        .TransformPoint(new Windows.Foundation.Point(0, 0)).Y - 5);
            }
        }

        private void NoteLostFocusHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // The note losing focus returns the scroller to the top.
            this.scroller.ScrollToVerticalOffset(0);
        }
        #endregion

        #region Layout switching
        private void SizeChangedHandler(object sender, Windows.UI.Xaml.SizeChangedEventArgs e)
        {
            // The scroller height follows the page height on every size change.
            this.scroller.Height = this.Height;
        }
        #endregion
    }
}
