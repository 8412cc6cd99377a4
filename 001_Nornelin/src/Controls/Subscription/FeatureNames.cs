/*
 * Exposes localized labels for subscription features as read-only properties. Each getter looks up
 * its resource key through AppResourceManager.Current on every read rather than caching it. The
 * subscription popup binds its feature grid to an instance.
 */
using Nornelin.Localization;

namespace Nornelin.Controls.Subscription
{
    public class FeatureNames
    {
        public string TextToSpeech
        {
            get { return AppResourceManager.Current.GetString("InAppItemsManager_TTS"); }
        }

        public string Highlights
        {
            get { return AppResourceManager.Current.GetString("InAppItemsManager_Highlights"); }
        }

        public string Notes
        {
            get { return AppResourceManager.Current.GetString("InAppItemsManager_Notes"); }
        }

        /// <summary>
        /// The property names differ from their keys: VintagePaper reads the preloaded-backgrounds
        /// string and CustomTextures reads the custom-backgrounds string.
        /// </summary>
        public string VintagePaper
        {
            get { return AppResourceManager.Current.GetString("InAppItemsManager_PreloadedBackgrounds"); }
        }

        public string CustomTextures
        {
            get { return AppResourceManager.Current.GetString("InAppItemsManager_CustomBackgrounds"); }
        }

        public string CustomCategories
        {
            get { return AppResourceManager.Current.GetString("InAppItemsManager_Categories"); }
        }

    }
}
