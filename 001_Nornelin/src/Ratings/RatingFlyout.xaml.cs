using System;
using Nornelin.Common;
using Nornelin.Controls.Popups;
using Nornelin.DataModel.Objects;
using Reader.Functional.SyncAPI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.Ratings
{
    /// <summary>
    /// Rates and reviews a book in the cloud account. The stars count half points, so the rating
    /// the server keeps is half the stars' value.
    /// </summary>
    public sealed partial class RatingFlyout : LayoutAwarePage
    {
        private BookCover cover;
        private int currentRating;

        public event EventHandler PopupClosed;

        public RatingFlyout()
        {
            InitializeComponent();
            Stars.StarsAreClickable = true;
            Loaded += LoadedHandler;
        }

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            var popup = Parent as Popup;
            if (popup != null)
                popup.Closed += (s, args) => PopupClosed?.Invoke(this, EventArgs.Empty);
        }

        public BookCover Cover
        {
            set
            {
                cover = value;
                TitleBlock.Text = value.Title ?? "";
            }
        }

        public int CurrentRating
        {
            set
            {
                currentRating = value;
                Stars.Rating = value;
            }
        }

        public string CurrentReview
        {
            set { ReviewBox.Text = value ?? ""; }
        }

        private void RatingChangedHandler(object sender, RatingChangedArgs e)
        {
            currentRating = e.NewRating;
        }

        private async void SubmitClickHandler(object sender, RoutedEventArgs e)
        {
            SubmitButton.IsEnabled = false;
            var result = await new RatingApiManager().SubmitRating(cover.Title, cover.Author, currentRating / 2.0, ReviewBox.Text, cover.UniqueIdentifier);
            SubmitButton.IsEnabled = true;
            if (result.ApiInitialResponse != null && result.ApiInitialResponse.Success)
                BackClickedHandler(this, null);
            else
                DialogManager.ShowMessage("", "The rating could not be sent.");
        }

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            var popup = Parent as Popup;
            if (popup != null)
                popup.IsOpen = false;
        }
    }
}
