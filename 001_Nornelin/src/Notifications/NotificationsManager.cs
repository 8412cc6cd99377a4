/*
 * Shows a one-line toast with long duration. Its launch attribute holds JSON built by
 * LaunchManager, so activating the toast comes back through PerformParametrizedLaunch as a
 * Toast/OpenLibrary request.
 */
using Nornelin.Launch;
using Nornelin.Localization;
using System.Text;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Nornelin.Notifications
{
    public class NotificationsManager
    {
        public void ShowImportCompletedNotification()
        {
            ShowNotification(AppResourceManager.Current.GetString("Notification_ImportFinished"));
        }

        public void ShowNotification(string text)
        {
            XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText01);
            // The ToastText01 template has a single text element, so index 0 receives the message.
            toastXml.GetElementsByTagName("text")[0].AppendChild(toastXml.CreateTextNode(text));

            // Set the duration
            IXmlNode toastNode = toastXml.SelectSingleNode("/toast");
            ((XmlElement)toastNode).SetAttribute("duration", "long");

            var launchManager = new LaunchManager();
            // The argument "10" becomes the library sorting method once the toast is activated.
            var parameters = launchManager.SerializeLaunchParameters(LaunchParameterTypes.Toast, LaunchActionTypes.OpenLibrary, 10.ToString());
            ((XmlElement)toastNode).SetAttribute("launch", parameters);

            ToastNotification toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }
    }
}
