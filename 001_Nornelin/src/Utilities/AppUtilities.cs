using Windows.ApplicationModel;

namespace Nornelin.Utilities
{
    public static class AppUtilities
    {
        /// <summary>
        /// The version of the installed package, e.g. "1.2.0.0".
        /// </summary>
        public static string Build
        {
            get
            {
                PackageVersion version = Package.Current.Id.Version;
                return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
            }
        }
    }
}
