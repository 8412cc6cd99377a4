using Callisto.Controls;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Nornelin.Localization;

namespace Nornelin.Controls.Popups
{
    public class DialogManager
    {

        public static void ShowYesNoMessage(string caption, string message, System.EventHandler<Result> resultHandler)
        {
            // An empty checkbox text means no checkbox is shown.
            ShowYesNoMessage(caption, message, resultHandler, "");
        }

        public static void ShowYesNoMessage(string caption, string message, System.EventHandler<Result> resultHandler, string checkBoxText)
        {
            ShowMessage(
                caption,
                message,
                resultHandler,
                checkBoxText,
                AppResourceManager.Current.GetString("Dialog_Yes"),
                AppResourceManager.Current.GetString("Dialog_No"),
                null
                );
        }

        public static void ShowMessage(string caption, string message)
        {
            // A single OK button, no result handler, and the first button highlighted.
            ShowMessage(caption, message, null, "", "OK", null, null, 0);
        }

        public static void ShowMessage(
            string caption, 
            string message, 
            System.EventHandler<Result> resultHandler, 
            string checkBoxText, 
            string firstButtonText, 
            string secondButtonText, 
            FrameworkElement optionalContent)
        {
            ShowMessage(caption, message, resultHandler, checkBoxText, firstButtonText, secondButtonText, optionalContent, 0);
        }

        /// <summary>
        /// defaultButtonIndex 0 highlights the first button, 1 the second, and any other value
        /// highlights neither.
        /// </summary>
        public static void ShowMessage(
            string caption,
            string message,
            System.EventHandler<Result> resultHandler,
            string checkBoxText,
            string firstButtonText,
            string secondButtonText,
            FrameworkElement optionalContent,
            int defaultButtonIndex)
        {
            var popup = new Popup() {IsLightDismissEnabled = true};
            var dialogContent = new CustomDialogContent()
            {
                Message = message,
                LeftButtonContent = firstButtonText
            };

            var messageBox = new CustomDialog()
            {
                Title = caption,
                Content = dialogContent,
                Foreground = new SolidColorBrush(Colors.White),
                BackButtonVisibility = Visibility.Collapsed,
                Background = new SolidColorBrush(Colors.Black)
            };

            switch (defaultButtonIndex)
            {
                case 0:
                    dialogContent.SetFirstButtonColored();
                    break;
                case 1:
                    dialogContent.SetSecondButtonColored();
                    break;
            }

            // A null or empty second text hides the right button, which leaves a one-button
            // dialog.
            if (!string.IsNullOrEmpty(secondButtonText))
                dialogContent.RightButtonContent = secondButtonText;
            else
                dialogContent.IsRightButtonEnabled = false;

            // A checkbox and optional content are exclusive. When checkbox text is given,
            // optionalContent is ignored.
            if (!string.IsNullOrEmpty(checkBoxText))
                dialogContent.CheckBoxContent = checkBoxText;
            else if (optionalContent != null)
            {
                dialogContent.OptionalContent = optionalContent;
                var dismissable = optionalContent as IDismissable;
                if (dismissable != null)
                    dismissable.ActionCalled += (o, a) => dialogContent.Dismiss();
            }

            System.Action closeAction = () =>
            {
                messageBox.IsOpen = false;
                popup.IsOpen = false;
            };

            if (resultHandler != null)
            {
                // The sender argument passed to resultHandler is the checkbox state as a boxed
                // bool, not the dialog.
                dialogContent.Dismissed += (s1, result) =>
                {
                    // The checkbox state counts only when a checkbox caption was set. Otherwise it
                    // is reported as false.
                    var isChecked = !(string.IsNullOrEmpty(dialogContent.CheckBoxContent)) && dialogContent.IsChecked;
                    closeAction();
                    switch (result)
                    {
                        case CustomMessageBoxResult.LeftButton:
                            resultHandler(isChecked, Result.FirstButton);
                            break;
                        case CustomMessageBoxResult.RightButton:
                            resultHandler(isChecked, Result.SecondButton);
                            break;
                        case CustomMessageBoxResult.Noting:
                            resultHandler(isChecked, Result.Noting);
                            break;
                    }
                };
            }
            else
            {
                dialogContent.Dismissed += (s1, result) => closeAction();
            }


            popup.Child = messageBox;
            // A light dismiss only hides the dialog here, and this path reports no result to
            // resultHandler.
            popup.Closed += (sender, o) => messageBox.IsOpen = false;
            popup.IsOpen = true;
            messageBox.IsOpen = true;
        }

        public enum Result
        {
            FirstButton,
            SecondButton,
            Noting
        }
    }
}
