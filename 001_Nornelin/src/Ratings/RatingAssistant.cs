/*
 * Fetches the user's stored rating and review for a book and opens a rating flyout pre-filled with
 * them, turning off type-to-search until the flyout's close event turns it back on.
 */
using System;
using Nornelin.Api.Data.Models;
using Windows.UI.Core;
using Callisto.Controls;
using Nornelin.Settings;
using Nornelin.DataModel.Objects;
using Reader.Functional.SyncAPI;
using Windows.ApplicationModel.Search;

namespace Nornelin.Ratings
{
    public class RatingAssistant
    {
        public async void ShowRatingNotification(BookCover cover)
        {
            // The identifier is parsed only when the book lacks a title or an author; otherwise
            // Guid.Empty is sent.
            Guid id = Guid.Empty;
            if (string.IsNullOrEmpty(cover.Title) || string.IsNullOrEmpty(cover.Author))
                Guid.TryParse(cover.UniqueIdentifier, out id);

            GetRatingResponse resp = await new RatingApiManager().GetRating(cover.Title, cover.Author, id);
            // With no response or no personal rating, the flyout opens at 0 with an empty review.
            double rating = 0;
            string review = "";
            if (resp != null)
            {
                if (resp.My != null)
                {
                    rating = resp.My.Value;
                    // The value is doubled before the int cast truncates it: 3.5 gives 7, and 2.25
                    // gives 4.
                    rating *= 2;
                    if (resp.My.Text != null)
                        review = resp.My.Text;
                }
            }

            SearchPane.GetForCurrentView().ShowOnKeyboardInput = false;

            RatingFlyout flyout = (RatingFlyout)new SettingsUIManager().ShowratingsFlyout();
            flyout.PopupClosed += ((object s, EventArgs args) => { SearchPane.GetForCurrentView().ShowOnKeyboardInput = true; });
            flyout.Cover = cover;
            flyout.CurrentRating = (int)rating;
            flyout.CurrentReview = review;
        }
    }
}
