/*
 * Turns a BookInfo record into a display-ready BookCover. ToBookCover copies the fields, marks the
 * result FilledIn and derives PercentRead, then ApplyCustomTemplate may swap the image path and
 * template for covers that show a package image instead of the book's own.
 */
using System;
using Nornelin.Utilities;
using Client.ELNONIX.Objects;
using Windows.UI.Xaml;

namespace Nornelin.DataModel.Objects
{
    public static class DataExtensions
    {
        public static BookCover ToBookCover(this BookInfo info)
        {
            // The (int) cast truncates the percent from PageStartIndexToPercent, so 37.9 becomes
            // 37.
            var result = new BookCover()
            {
                Author = info.Author,
                Description = info.Description,
                FilePath = info.FilePath,
                ImagePath = info.TitleImagePath,
                IsLocal = info.IsLocal,
                Status = Status.FilledIn,
                Title = info.Title,
                UniqueIdentifier = info.UID,
                ContentType = info.ContentType,
                IsNew = info.IsNew,
                SynchronizationEnabled = info.SynchronizationEnabled,
                PercentRead = (int)ContentNavigationUtilities.PageStartIndexToPercent(
                                              info.CurrentPageStartsAt, info.TotalWords),
                Categories = info.Categories
            };

            ApplyCustomTemplate(result);

            return result;
        }

        private static void ApplyCustomTemplate(BookCover cov)
        {
            // With the embedded covers switched off, every book shows as one without its own image.
            if (!Nornelin.Settings.ContentSettings.Instance.UseImbeddedCover)
                cov.ImagePath = "ms-appx:///Assets/DefaultCover.jpg";
            // Matches the default cover set just above and any other package image. These get the
            // no-image template and a title and author upper-cased under the current culture,
            // while null or empty texts pass through unchanged.
            if (cov.ImagePath.StartsWith("ms-appx:///"))
            {
                cov.CustomTemplate = Application.Current.Resources["BBooksTemplateNoImage"] as DataTemplate;

                cov.Title = !string.IsNullOrEmpty(cov.Title) ? cov.Title.ToUpper() : cov.Title;
                cov.Author = !string.IsNullOrEmpty(cov.Author) ? cov.Author.ToUpper() : cov.Author;
            }
        }
    }
}
