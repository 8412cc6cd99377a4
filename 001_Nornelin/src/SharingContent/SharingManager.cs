/*
 * Offers two ways to share: opening a Twitter share URL through the system launcher, and showing
 * the system share pane filled with a title and a web link to the app's site.
 */
#region

using System;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;

#endregion

namespace Nornelin.SharingContent
{
    public partial class SharingManager
    {
        public async void ShareByTwitter(string text)
        {
            // The text is escaped so characters such as spaces or ampersands cannot break the
            // query string, and null becomes empty text.
            await Launcher.LaunchUriAsync(
                new Uri("https://twitter.com/share?url=http://www.reader.example&text=" + Uri.EscapeDataString(text ?? string.Empty) +
                        "&via=readerapp"));
        }

        public void ShareTrialApp()
        {
            var dataTransferManager = DataTransferManager.GetForCurrentView();
            // The handler fills the request when the share pane asks for data, so it is attached
            // before the pane is shown.
            dataTransferManager.DataRequested += ShareLinkHandler;
            DataTransferManager.ShowShareUI();
        }

        /// <summary>
        /// Shares the link to the app's site.
        /// </summary>
        private void ShareLinkHandler(DataTransferManager sender, DataRequestedEventArgs args)
        {
            args.Request.Data.Properties.Title = "Nornelin";
            args.Request.Data.SetWebLink(new Uri("http://www.reader.example"));
        }
    }
}
