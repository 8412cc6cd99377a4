using System;
using Windows.Networking.Connectivity;

namespace Reader.Shared.Utilities
{
    public static class WebUtilities
    {
        public static bool IsInternetAvailable()
        {
            ConnectionProfile profile = NetworkInformation.GetInternetConnectionProfile();
            return profile != null && profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
        }

        /// <summary>
        /// The last segment of the address's path, unescaped, e.g. "book.epub".
        /// </summary>
        public static string GetFileNameFromUrl(string url)
        {
            return Uri.UnescapeDataString(System.IO.Path.GetFileName(new Uri(url).AbsolutePath));
        }
    }
}
