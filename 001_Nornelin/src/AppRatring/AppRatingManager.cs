/*
 * Decides when to ask the user for a Store review, using counters and flags kept in
 * ContentSettings, and runs a short chain of dialogs. IncreaseActiveDaysCounter adds at most one
 * to the active-day count per calendar day. ShowRatingIfApplicable checks that count, the
 * working-minute count and the answered flag before asking whether the user likes the app. A yes
 * leads to a dialog with a rate button and an ask-later choice, and a no leads to an offer to send
 * feedback by mail. Once the answered flag is set the prompt never returns, while ask-later resets
 * the day count so it returns after more active days.
 */
using Nornelin.Controls.Popups;
using Nornelin.Localization;
using Nornelin.Settings;
using Windows.System;
using System;

namespace Nornelin.AppRatring
{
    public class AppRatingManager
    {
        /// <summary>
        /// Compared with NumberOfActiveDays, which counts distinct calendar days on which
        /// IncreaseActiveDaysCounter ran, not days elapsed.
        /// </summary>
        const int NumberOfDaysToAskAfter = 5;
        /// <summary>
        /// Threshold for NumberOfWorkingMinutes; this class reads that setting but never changes
        /// it.
        /// </summary>
        const int NumberOfWorkingMinutesToAskAfter = 300;

        public void ShowRatingIfApplicable()
        {
            if (!AreConditionsMet())
                return;

            DialogManager.ShowYesNoMessage(AppResourceManager.Current.GetString("MsgBox_Question_Header"), AppResourceManager.Current.GetString("AppRatingManager_DoYouLoveQuestion"),
                (isChecked, result) =>
            {
                if (result == DialogManager.Result.FirstButton)
                {
                    // Only UserLikesTheApp is set here, not the answered flag, so the prompt stays
                    // eligible until the follow-up dialog or its rate button records an answer.
                    ContentSettings.Instance.UserLikesTheApp = true;
                    ShowLikesMessage();
                }
                else
                {
                    // Any result other than the first button counts as a no and stops all later
                    // prompts.
                    ContentSettings.Instance.UserAnsweredIfHeLikesTheApp = true;
                    ShowDoesntLikeMessage();
                }
            });
        }

        private static void ShowLikesMessage()
        {
            var button = new RateButton();
            button.Click += async delegate
            {
                ContentSettings.Instance.UserAnsweredIfHeLikesTheApp = true;
                // Opens the Store review page addressed by this app's package family name.
                await Launcher.LaunchUriAsync(new Uri("ms-windows-store:REVIEW?PFN=" + Windows.ApplicationModel.Package.Current.Id.FamilyName));
            };
            DialogManager.ShowMessage(AppResourceManager.Current.GetString("AppRatingManager_LikesMessageHeader"), 
                AppResourceManager.Current.GetString("AppRatingManager_LikesMessage"), (isChecked, result) =>
            {
                if (result == DialogManager.Result.FirstButton)
                {
                    // Ask later: with the count at 2 and today's date stored, three more distinct
                    // active days are needed before the 5-day threshold is met again.
                    ContentSettings.Instance.NumberOfActiveDays = 2;
                    ContentSettings.Instance.DateWhenActiveDaysCounterWasUpdated = DateTime.Now;
                }
                else
                    ContentSettings.Instance.UserAnsweredIfHeLikesTheApp = true;
            }, "", AppResourceManager.Current.GetString("AppRatingManager_LikesMessageAskLater"),
            AppResourceManager.Current.GetString("AppRatingManager_LikesMessageNo"), optionalContent: button);
        }

        private static void ShowDoesntLikeMessage()
        {
            DialogManager.ShowYesNoMessage(AppResourceManager.Current.GetString("AppRatingManager_DoesntLikeHeader"),
                AppResourceManager.Current.GetString("AppRatingManager_DoesntLikeMessage"), async (isChecked, result) =>
            {
                if (result == DialogManager.Result.FirstButton)
                {
                    try
                    {
                        var uri = new Uri("mailto:support@reader.example?subject=Concerns about Nornelin - Nornelin W8 build " + Utilities.AppUtilities.Build);
                        await Launcher.LaunchUriAsync(uri);
                    }
                    catch { }
                }
            });
        }

        private static bool AreConditionsMet()
        {
            // All three must hold; for example 6 active days with 299 working minutes still
            // returns false.
            return ContentSettings.Instance.NumberOfActiveDays >= NumberOfDaysToAskAfter &&
                ContentSettings.Instance.NumberOfWorkingMinutes >= NumberOfWorkingMinutesToAskAfter &&
                !ContentSettings.Instance.UserAnsweredIfHeLikesTheApp;
        }

        public void IncreaseActiveDaysCounter()
        {
            var lastDate = ContentSettings.Instance.DateWhenActiveDaysCounterWasUpdated;
            lastDate = lastDate.Date;
            // Only the date parts are compared, so repeated calls on the same day add nothing.
            if (lastDate.Equals(DateTime.Now.Date))
                return;

            // Stores the full current time, but the next call compares only its date.
            ContentSettings.Instance.DateWhenActiveDaysCounterWasUpdated = DateTime.Now;
            ContentSettings.Instance.NumberOfActiveDays += 1;
        }

    }
}
