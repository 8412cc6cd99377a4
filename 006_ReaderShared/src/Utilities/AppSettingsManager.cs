using Windows.Storage;

namespace Reader.Shared.Utilities
{
    /// <summary>
    /// Values kept in the app's local settings.
    /// </summary>
    public class AppSettingsManager
    {
        private static readonly AppSettingsManager current = new AppSettingsManager();

        public static AppSettingsManager Current
        {
            get { return current; }
        }

        public void SaveValue(string key, object value)
        {
            ApplicationData.Current.LocalSettings.Values[key] = value;
        }

        /// <summary>
        /// Null when nothing was saved under the key.
        /// </summary>
        public object GetValue(string key)
        {
            object value;
            ApplicationData.Current.LocalSettings.Values.TryGetValue(key, out value);
            return value;
        }
    }
}
