/*
 * One shared instance reads localized strings from the default resource map and from the "Genres"
 * map. ReloadResources reloads nothing itself; it only raises UILanguageChanged so subscribers can
 * fetch their strings again.
 */
using System;
using System.Text;
using Windows.ApplicationModel.Resources;

namespace Nornelin.Localization
{
    public class AppResourceManager
    {
        /// <summary>
        /// The private constructor and this eagerly created field make Current the only instance.
        /// </summary>
        private static AppResourceManager current = new AppResourceManager();
        
        ResourceLoader loader = new ResourceLoader();
        ResourceLoader loaderGenres = new ResourceLoader("Genres");
        
        AppResourceManager()
        {
        }

        public static AppResourceManager Current
        {
            get
            {
                return current;
            }
        }

        public string GetString(string key)
        {
            return loader.GetString(key);
        }

        public string GetGenre(string key)
        {
            return loaderGenres.GetString(key);
        }

        public void ReloadResources()
        {
            OnUILanguageChanged();
        }

        public event EventHandler UILanguageChanged;

        void OnUILanguageChanged()
        {
            // Raising is skipped when there are no subscribers.
            if (UILanguageChanged != null)
            {
                UILanguageChanged(this, EventArgs.Empty);
            }
        }
    }
}
