/*
 * Keeps the reader's user preferences and app state as typed properties over the app's local
 * settings container, reached through one shared instance created when the class is first
 * initialized. Each getter calls GetValueOrDefault with a string key and a per-setting default, so
 * a setting that was never written reads as its default. Each setter writes through SaveValue at
 * once. Some setters, such as those for text alignment, font, colors, background, header, footer
 * and embedded cover, then raise a matching change event so listeners can redraw. Dates are kept
 * as en-US formatted strings and the landscape page transition as its Id, and both are converted
 * back on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage;
using Nornelin;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI;
using Windows.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI.Xaml.Media.Imaging;
using Nornelin.Transitions;
using System.Globalization;

namespace Nornelin.Settings
{
    public class ContentSettings
    {
        /// <summary>
        /// Local settings container of the current app, assigned once in the constructor; if that
        /// lookup throws, the field keeps its null initializer.
        /// </summary>
        private ApplicationDataContainer isolatedStore = null;

        /// <summary>
        /// Raised by the UseImbeddedCover setter after it saves, with this instance as sender.
        /// </summary>
        public event EventHandler UseEmbeddedCoverChanged;
        private void OnUseEmbeddedCoverChanged()
        {
            // The null check skips raising when nothing has subscribed, since invoking a null
            // delegate throws; every raiser in this class uses the same check.
            if (UseEmbeddedCoverChanged != null)
            {
                UseEmbeddedCoverChanged(this, new EventArgs());
            }
        }

        public event EventHandler TextAlignChanged;
        /// <summary>
        /// Forwards whatever sender and arguments it is given. The property setters pass null as
        /// sender to this and to the font, color, background and gradient raisers below, so their
        /// handlers cannot use sender to find this instance.
        /// </summary>
        private void OnTextAlignChanged(object sender, EventArgs e)
        {
            if (TextAlignChanged != null)
            {
                TextAlignChanged(sender, e);
            }
        }

        public event EventHandler FontSizeChanged;
        private void OnFontSizeChanged(object sender, EventArgs e)
        {
            if (FontSizeChanged != null)
            {
                FontSizeChanged(sender, e);
            }
        }

        public event EventHandler FontFamilyChanged;
        private void OnFontFamilyChanged(object sender, EventArgs e)
        {
            if (FontFamilyChanged != null)
            {
                FontFamilyChanged(sender, e);
            }
        }

        /// <summary>
        /// Raised by the FontColor setter; there is no separately named font color event.
        /// </summary>
        public event EventHandler ForegroundChanged;
        private void OnForegroundChanged(object sender, EventArgs e)
        {
            if (ForegroundChanged != null)
            {
                ForegroundChanged(sender, e);
            }
        }

        /// <summary>
        /// Raised by both the BackgroundColor and BackgroundImage setters, so a handler cannot tell
        /// from the event which of the two changed.
        /// </summary>
        public event EventHandler BackgroundChanged;
        private void OnBackgroundChanged(object sender, EventArgs e)
        {
            if (BackgroundChanged != null)
            {
                BackgroundChanged(sender, e);
            }
        }

        /// <summary>
        /// Raised only by the GradientColor setter; LightGradientColor and TransparentGradientColor
        /// save without raising it.
        /// </summary>
        public event EventHandler GradientChanged;
        private void OnGradientChanged(object sender, EventArgs e)
        {
            if (GradientChanged != null)
            {
                GradientChanged(sender, e);
            }
        }

        public event EventHandler GradientBorderChanged;
        private void OnGradientBorderChanged(object sender, EventArgs e)
        {
            if (GradientBorderChanged != null)
            {
                GradientBorderChanged(sender, e);
            }
        }

        public event EventHandler SettingsSaved;
        private void OnSettingsSaved()
        {
            if (SettingsSaved != null)
            {
                SettingsSaved(this, new EventArgs());
            }
        }

        public event EventHandler FontLineHeightChanged;
        private void OnFontLineHeightChanged()
        {
            if (FontLineHeightChanged != null)
            {
                FontLineHeightChanged(this, new EventArgs());
            }
        }

        public event EventHandler SimpleModeChanged;
        /// <summary>
        /// Public, unlike the other raisers, so code outside the class can raise SimpleModeChanged;
        /// the SimpleModeIsOn setter does not call it.
        /// </summary>
        public void OnSimpleModeChanged()
        {
            if (SimpleModeChanged != null)
            {
                SimpleModeChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raised by the HeaderIsEnabled setter; FooterEnabledChanged below follows the same rule
        /// for FooterIsEnabled.
        /// </summary>
        public event EventHandler HeaderEnabledChanged;
        private void OnHeaderEnabledChanged()
        {
            if (HeaderEnabledChanged != null)
            {
                HeaderEnabledChanged(this, new EventArgs());
            }
        }

        public event EventHandler FooterEnabledChanged;
        private void OnFooterEnabledChanged()
        {
            if (FooterEnabledChanged != null)
            {
                FooterEnabledChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The only route to raising SettingsSaved. It writes nothing itself, because every setter
        /// has already written its value to the store.
        /// </summary>
        public void NotifySettingsAreSaved()
        {
            OnSettingsSaved();
        }
        #region SETTINGS KEYS AND DEFAULT VALUES
        /// <summary>
        /// Each setting pairs a default, used whenever its key is absent from the store, with a key
        /// string. The key strings are the names under which values persist, so changing one makes
        /// earlier saved values unreachable and the setting falls back to its default.
        /// </summary>
        private double fontSizeDefault = 21;
        private const string FONT_SIZE_KEY = "fontSizeSetting";

        private string fontFamilyDefault = "Times New Roman";
        private const string FONT_FAMILY_KEY = "fontFamilySetting";

        private double fontLineHeightDefault = 6;
        private const string FONT_LINE_HEIGHT_KEY = "fontLineHeightSetting";

        /// <summary>
        /// Colors are held as '#'-prefixed hex text; this class returns them as strings and does
        /// not parse or check them.
        /// </summary>
        private string fontColorDefault = "#000000";
        private const string FONT_COLOR_KEY = "fontColorKey";

        private string backColorDefault = "#f5deb3";
        private const string BACK_COLOR_KEY = "backColorKey";

        private const string BACK_IMAGE_KEY = "backImageKey";

        private string gradientColorDefault = "#663d00";
        private const string GRADIENT_COLOR_KEY = "gradientColorKey";

        private string gradientBorderColorDefault = "#998250";
        private const string GRADIENT_BORDER_COLOR_KEY = "gradientBorderColorKey";

        private string lightGradientColorDefault = "#ffffff";
        private const string LIGHT_GRADIENT_COLOR_KEY = "lightGradientColorKey";

        private string transparentGradientColorDefault = "#00ffffff";
        private const string TRANSPARENT_GRADIENT_COLOR_KEY = "transparentGradientColorKey";

        private double coverShadowOpacityDefault = 0.4;
        private const string COVER_SHADOW_OPACITY_KEY = "coverShadowOpacityKey";

        private bool defaultStoresListConstructedValue = false;
        private const string STORES_LIST_CONSTRUCTED_KEY = "storesListConstructedKey";

        /// <summary>
        /// Stored and returned as a bare int; nothing here checks it against a range.
        /// </summary>
        private int defaultLibrarySortingMethod = 8;
        private const string LIBRARY_SORTING_METHOD_KEY = "librarySortingMethodKey";

        private bool defaultSampleBooksAddedValue = false;
        private const string SAMPLE_BOOKS_ADDED_KEY = "sampleBooksAddedKey";

        private bool defaultSimpleModeIsOn = false;
        /// <summary>
        /// Saved values already sit under this exact key text, which differs from the constant's
        /// name, so the text must stay as it is.
        /// </summary>
        private const string SIMPLE_MODE_ON_KEY = "simleModeOnKey";

        private const string TEXT_ALIGN_KEY = "textAlignKey";
        /// <summary>
        /// Only the default for TextIsJustified, with true meaning justified; the current value
        /// always comes from the store.
        /// </summary>
        private bool textAlignJustify = true;

        private const string LANDSCAPE_TRANSITION_KEY = "landscapeTransitionKey";
        /// <summary>
        /// Default transition Id that LandscapeTransition matches against PageTransition.Id; it
        /// must exist in PageTransitions.List, or the getter throws.
        /// </summary>
        private int defaultLandscapeTransitionValue = 3;

        private const string USE_EMBEDDED_COVER_KEY = "useEmbeddedCoverKey";
        private bool defaultUseEmbeddedCover = true;

        private const string HYPHENATION_ENABLED_KEY = "hyphenationEnabledKey";
        private bool defaultHyphenationEnabledValue = true;

        private const string HEADER_ENABLED_KEY = "headerEnabledKey";
        private bool defaultHeaderEnabledValue = true;

        private const string FOOTER_ENABLED_KEY = "footerEnabledKey";
        private bool defaultFooterEnabledValue = true;

        private string highlightColorDefault = "#ff00ff";
        private const string HIGHLIGHT_COLOR_KEY = "highlightColorKey";

        private const string BACKGROUND_SYNC_ENABLED_KEY = "backgroundSyncEnabled";
        private bool backgroundSyncEnabledDefault = false;

        private const string SYNC_ENABLED_KEY = "SyncEnabled";
        private bool syncEnabledDefault = false;

        /// <summary>
        /// This key and several below have no default field; their getters pass false, 0, an empty
        /// string or a computed date inline.
        /// </summary>
        private const string SYNC_INDICATOR_ENABLED_KEY = "SyncIndicatorEnabledKey";

        private const string DONT_ASK_ABOUT_SYNC_KEY = "DontAskAboutSyncKey";
        private bool dontAskAboutSyncDefault = false;

        private const string USER_LIKES_THE_APP_KEY = "UserLikesTheApp";

        private const string USER_ANSWERERD_IF_HE_LIKES_THE_APP_KEY = "UserAnweredIfHeLikesTheApp";

        private const string NUMBER_OF_DAYS_ACTIVE_KEY = "NumberOfDaysActiveKey";

        private const string NUMBER_OF_WORKING_MINUTES_KEY = "NumberOfWorkingMinutesKey";

        private const string DATE_ACTIVE_DAYS_COUNTER_UPDATED_KEY = "DateActiveDaysCounterUpdatedKey";

        private const string SYNC_NEW_BOOKS_AUTOMATICALLY_KEY = "SyncNewBookAutomaticallyKey";

        private const string DO_NOT_SHOW_MULTIPLE_DOWNLOADS_SYNC_WARNING_KEY = "DoNotShowMultipleDownloadsSyncWarningKey";

        private const string USE_3RD_PAGE_TRANSPARENCY_IN_PORTRAIT_KEY = "Use3rdPageTransparencyInPortraitKey";

        private const string TTS_VOICE_KEY = "ttsVoiceKey";
        //Price offer expiry time
        private const string PROMO_OFFER_EXPIRES_KEY = "promoOfferExpiresKey";

        private const string IS_PRICE_INFO_DOWNLOADED_KEY = "isPriceInfoDownloadedKey";
        private const string IS_PAID_APP_KEY = "isPaidAppKey";

        private const string USER_SAW_TRIAL_APP_SHARING_OFFER_KEY = "userSawTtrialAppSharingOfferKey";
        #endregion
        /// <summary>
        /// Created during class initialization and shared through Instance. The constructor is
        /// private, so every reader and writer uses the same store and the same event
        /// subscriptions.
        /// </summary>
        private static ContentSettings instance = new ContentSettings();

        private ContentSettings()
        {
            try
            {
                // If reading the local settings throws, the exception is swallowed and
                // isolatedStore stays null; nothing here retries the lookup.
                isolatedStore = ApplicationData.Current.LocalSettings;
            }
            catch (Exception)
            {
            }
        }
        

        public static ContentSettings Instance
        {
            get 
            {
                return instance;
            }
        }

        /// <summary>
        /// Writes value under key and returns true when the store was written: either the key was
        /// absent and is added, or the != test passes and the entry is replaced. Both operands of
        /// that != are typed object, so it compares references, not values. Setters in this class
        /// ignore the result and raise their events either way.
        /// </summary>
        public bool SaveValue(String key, Object value)
        {
            bool savedValueChanged = false;
            // ContainsKey picks between replacing and adding, because Add throws on a key that is
            // already present.
            if (isolatedStore.Values.ContainsKey(key))
            {
                if (isolatedStore.Values[key] != value)
                {
                    isolatedStore.Values[key] = value;
                    savedValueChanged = true;
                }
            }
            else
            {
                isolatedStore.Values.Add(key, value);
                savedValueChanged = true;
            }

            return savedValueChanged;
        }

        /// <summary>
        /// Returns the stored value cast to valueType, or defaultValue when the key is absent.
        /// Nothing is written on a miss, so the default is used again on each read until a setter
        /// saves.
        /// </summary>
        public valueType GetValueOrDefault<valueType>(String key, valueType defaultValue)
        {
            valueType res;
            if (isolatedStore.Values.ContainsKey(key))
            {
                // This cast unboxes, so the stored value must have exactly the requested type: a
                // value saved as an int and read with valueType double throws
                // InvalidCastException.
                res = (valueType)isolatedStore.Values[key];
            }
            else
            {
                res = defaultValue;
            }

            return res;
        }

        public PageTransition LandscapeTransition
        {
            get 
            {
                // With nothing saved, the Id is 3. First throws InvalidOperationException if no
                // entry in PageTransitions.List has the stored Id. The object returned comes from
                // that list, not the instance that was assigned.
                int defTransitionIndex = GetValueOrDefault<int>(LANDSCAPE_TRANSITION_KEY, defaultLandscapeTransitionValue);
                return PageTransitions.List.Where(p => p.Id.Equals(defTransitionIndex)).First();
            }
            set
            {
                // Only the Id is persisted, and no event is raised for a new transition.
                SaveValue(LANDSCAPE_TRANSITION_KEY, value.Id);
            }
        }

        public bool TextIsJustified
        {
            get
            {
                return GetValueOrDefault<bool>(TEXT_ALIGN_KEY, textAlignJustify);
            }
            set
            {
                // Saving comes before raising, so a handler that reads TextIsJustified back sees
                // the new value. The event fires on every assignment, even if the value did not
                // change, and the other event-raising setters follow the same order.
                SaveValue(TEXT_ALIGN_KEY, value);
                OnTextAlignChanged(null, new EventArgs());
            }
        }

        public double FontSize
        {
            get
            {
                return GetValueOrDefault<double>(FONT_SIZE_KEY, fontSizeDefault);
            }
            set
            {
                SaveValue(FONT_SIZE_KEY, value);
                OnFontSizeChanged(null, new EventArgs());
			}
		}

        public double FontLineHeight
        {
            get
            {
                return GetValueOrDefault<double>(FONT_LINE_HEIGHT_KEY, fontLineHeightDefault);
            }
            set
            {
                SaveValue(FONT_LINE_HEIGHT_KEY, value);
                OnFontLineHeightChanged();
            }
        }

        public FontFamily FontFamily
        {
            get
            {
                // A new FontFamily is built from the stored name on every read, so two reads give
                // distinct objects. The setter persists only the Source name.
                return new FontFamily(GetValueOrDefault<String>(FONT_FAMILY_KEY, fontFamilyDefault));
            }
            set
            {
                SaveValue(FONT_FAMILY_KEY, value.Source);
				OnFontFamilyChanged(null, new EventArgs());
			}
		}

        public String FontColor
        {
            get
            {
                return GetValueOrDefault<String>(FONT_COLOR_KEY, fontColorDefault);
            }
            set
            {
                SaveValue(FONT_COLOR_KEY, value);
                // Font color changes are announced through ForegroundChanged.
                OnForegroundChanged(null, new EventArgs());
			}
		}

        public String BackgroundColor
        {
            get
            {
                return GetValueOrDefault<String>(BACK_COLOR_KEY, backColorDefault);
            }
            set
            {
                SaveValue(BACK_COLOR_KEY, value);
                OnBackgroundChanged(null, new EventArgs());
            }
        }

        public String GradientColor
        {
            get
            {
                return GetValueOrDefault<String>(GRADIENT_COLOR_KEY, gradientColorDefault);
            }
            set
            {
                SaveValue(GRADIENT_COLOR_KEY, value);
                OnGradientChanged(null, new EventArgs());
            }
        }

        public String GradientBorderColor
        {
            get
            {
                return GetValueOrDefault<String>(GRADIENT_BORDER_COLOR_KEY, gradientBorderColorDefault);
            }
            set
            {
                SaveValue(GRADIENT_BORDER_COLOR_KEY, value);
                OnGradientBorderChanged(null, new EventArgs());
			}
		}

        public String LightGradientColor
        {
            get
            {
                return GetValueOrDefault<String>(LIGHT_GRADIENT_COLOR_KEY, lightGradientColorDefault);
            }
            set
            {
                // No event is raised here or in TransparentGradientColor, so listeners see the new
                // value only when they read the property again.
                SaveValue(LIGHT_GRADIENT_COLOR_KEY, value);
            }
        }

        public String TransparentGradientColor
        {
            get
            {
                return GetValueOrDefault<String>(TRANSPARENT_GRADIENT_COLOR_KEY, transparentGradientColorDefault);
            }
            set
            {
                SaveValue(TRANSPARENT_GRADIENT_COLOR_KEY, value);
            }
        }

        public double CoverShadowOpacity
        {
            get
            {
                return GetValueOrDefault<double>(COVER_SHADOW_OPACITY_KEY, coverShadowOpacityDefault);
            }
            set
            {
                // Saved as given, with no clamping to the 0 to 1 opacity range.
                SaveValue(COVER_SHADOW_OPACITY_KEY, value);
            }
        }

        public Boolean IsStoresListBuilt
        {
            get
            {
                return GetValueOrDefault<Boolean>(STORES_LIST_CONSTRUCTED_KEY, defaultStoresListConstructedValue);
            }
            set
            {
                SaveValue(STORES_LIST_CONSTRUCTED_KEY, value);
            }
        }

        public int LibrarySortingMethod
        {
            get
            {
                return GetValueOrDefault<int>(LIBRARY_SORTING_METHOD_KEY, defaultLibrarySortingMethod);
            }
            set
            {
                SaveValue(LIBRARY_SORTING_METHOD_KEY, value);
            }
        }

        public Boolean AreSampleBooksAdded
        {
            get
            {
                return GetValueOrDefault<Boolean>(SAMPLE_BOOKS_ADDED_KEY, defaultSampleBooksAddedValue);
            }
            set
            {
                SaveValue(SAMPLE_BOOKS_ADDED_KEY, value);
            }
        }

        public Boolean SimpleModeIsOn
        {
            get
            {
                return GetValueOrDefault<Boolean>(SIMPLE_MODE_ON_KEY, defaultSimpleModeIsOn);
            }
            set
            {
                // Saves without raising SimpleModeChanged; that event is raised only through the
                // public OnSimpleModeChanged.
                SaveValue(SIMPLE_MODE_ON_KEY, value);
            }
        }

        public Boolean UseImbeddedCover
        {
            get
            {
                return GetValueOrDefault<bool>(USE_EMBEDDED_COVER_KEY, defaultUseEmbeddedCover);
            }
            set
            {
                SaveValue(USE_EMBEDDED_COVER_KEY, value);
                // Unlike the font and color setters, this raises its event with this instance as
                // sender.
                OnUseEmbeddedCoverChanged();
            }
        }

        public Boolean HyphenationIsEnabled
        {
            get
            {
                return GetValueOrDefault<bool>(HYPHENATION_ENABLED_KEY, defaultHyphenationEnabledValue);
            }
            set
            {
                SaveValue(HYPHENATION_ENABLED_KEY, value);
            }
        }

        public Boolean HeaderIsEnabled
        {
            get
            {
                return GetValueOrDefault<bool>(HEADER_ENABLED_KEY, defaultHeaderEnabledValue);
            }
            set
            {
                SaveValue(HEADER_ENABLED_KEY, value);
                OnHeaderEnabledChanged();
            }
        }

        public Boolean FooterIsEnabled
        {
            get
            {
                return GetValueOrDefault<bool>(FOOTER_ENABLED_KEY, defaultFooterEnabledValue);
            }
            set
            {
                SaveValue(FOOTER_ENABLED_KEY, value);
                OnFooterEnabledChanged();
            }
        }

        public string HighlightColor
        {
            get
            {
                return GetValueOrDefault<String>(HIGHLIGHT_COLOR_KEY, highlightColorDefault);
            }
            set
            {
                SaveValue(HIGHLIGHT_COLOR_KEY, value);
            }
        }

        public string BackgroundImage
        {
            get
            {
                return GetValueOrDefault<String>(BACK_IMAGE_KEY, "");
            }
            set
            {
                SaveValue(BACK_IMAGE_KEY, value);
                // Shares BackgroundChanged with BackgroundColor, so listeners reload both color
                // and image on either change.
                OnBackgroundChanged(null, new EventArgs());
            }
        }

        public Boolean IsBackgroundSyncEnabled
        {
            get
            {
                // Each sync setting is stored on its own, and this class does not tie them
                // together. For example, IsBackgroundSyncEnabled can read true while IsSyncEnabled
                // reads false.
                return GetValueOrDefault<Boolean>(BACKGROUND_SYNC_ENABLED_KEY, backgroundSyncEnabledDefault);
            }
            set
            {
                SaveValue(BACKGROUND_SYNC_ENABLED_KEY, value);
            }
        }

        public Boolean IsSyncEnabled
        {
            get
            {
                return GetValueOrDefault<Boolean>(SYNC_ENABLED_KEY, syncEnabledDefault);
            }
            set
            {
                SaveValue(SYNC_ENABLED_KEY, value);
            }
        }

        public Boolean IsSyncIndicatorEnabled
        {
            get
            {
                return GetValueOrDefault<Boolean>(SYNC_INDICATOR_ENABLED_KEY, false);
            }
            set
            {
                SaveValue(SYNC_INDICATOR_ENABLED_KEY, value);
            }
        }

        public Boolean DontAskAboutSync
        {
            get
            {
                return GetValueOrDefault<Boolean>(DONT_ASK_ABOUT_SYNC_KEY, dontAskAboutSyncDefault);
            }
            set
            {
                SaveValue(DONT_ASK_ABOUT_SYNC_KEY, value);
            }
        }

        public Boolean SyncNewBooksAutomatically
        {
            get
            {
                return GetValueOrDefault<Boolean>(SYNC_NEW_BOOKS_AUTOMATICALLY_KEY, false);
            }
            set
            {
                SaveValue(SYNC_NEW_BOOKS_AUTOMATICALLY_KEY, value);
            }
        }

        public Boolean UserLikesTheApp
        {
            get
            {
                return GetValueOrDefault<Boolean>(USER_LIKES_THE_APP_KEY, false);
            }
            set
            {
                SaveValue(USER_LIKES_THE_APP_KEY, value);
            }
        }

        public Boolean UserAnsweredIfHeLikesTheApp
        {
            get
            {
                return GetValueOrDefault<Boolean>(USER_ANSWERERD_IF_HE_LIKES_THE_APP_KEY, false);
            }
            set
            {
                SaveValue(USER_ANSWERERD_IF_HE_LIKES_THE_APP_KEY, value);
            }
        }

        public int NumberOfActiveDays
        {
            get
            {
                return GetValueOrDefault<int>(NUMBER_OF_DAYS_ACTIVE_KEY, 0);
            }
            set
            {
                // A plain stored counter that starts at 0. Raising it means reading the value and
                // then writing the new one back; no increment helper exists here.
                SaveValue(NUMBER_OF_DAYS_ACTIVE_KEY, value);
            }
        }

        public int NumberOfWorkingMinutes
        {
            get
            {
                return GetValueOrDefault<int>(NUMBER_OF_WORKING_MINUTES_KEY, 0);
            }
            set
            {
                SaveValue(NUMBER_OF_WORKING_MINUTES_KEY, value);
            }
        }

        public DateTime DateWhenActiveDaysCounterWasUpdated
        {
            get
            {
                CultureInfo culture = new CultureInfo("en-US");
                // The date is stored as an en-US formatted string and parsed with the same
                // culture, so the round trip does not depend on the device's culture. With nothing
                // saved, the default is the current time minus one day, formatted and parsed back,
                // which drops fractions of a second. For example, a read at 10:00:30.5 returns
                // 10:00:30 on the previous day.
                return DateTime.Parse(GetValueOrDefault<String>(DATE_ACTIVE_DAYS_COUNTER_UPDATED_KEY, DateTime.Now.AddDays(-1).ToString(culture)), culture);
            }
            set
            {
                // Must use the same culture as the getter's parse, or stored text could fail to
                // parse or parse to a different day and month.
                SaveValue(DATE_ACTIVE_DAYS_COUNTER_UPDATED_KEY, value.ToString(new CultureInfo("en-US")));
            }
        }

        public bool DoNotShowMultipleDownloadsSyncWarning
        {
            get
            {
                return GetValueOrDefault<Boolean>(DO_NOT_SHOW_MULTIPLE_DOWNLOADS_SYNC_WARNING_KEY, false);
            }
            set
            {
                SaveValue(DO_NOT_SHOW_MULTIPLE_DOWNLOADS_SYNC_WARNING_KEY, value);
            }
        }

        public DateTime OfferExpiryTime
        {
            get
            {
                CultureInfo culture = new CultureInfo("en-US");
                // With nothing saved, DateTime.MinValue goes through the same en-US string round
                // trip, so an offer that was never set reads as the earliest possible time.
                return DateTime.Parse(GetValueOrDefault<String>(PROMO_OFFER_EXPIRES_KEY, DateTime.MinValue.ToString(culture)), culture);
            }
            set
            {
                SaveValue(PROMO_OFFER_EXPIRES_KEY, value.ToString(new CultureInfo("en-US")));
            }
        }

        public event EventHandler ThirdPageTransparencyOff;
        private void OnThirdPageTransparencyOff()
        {
            if (ThirdPageTransparencyOff != null)
            {
                // Passes null as sender, like the font and color events.
                ThirdPageTransparencyOff(null, new EventArgs());
            }
        }

        /// <summary>
        /// This contol whether 3rd page will be transparent in portrait mode
        /// </summary>
        public Boolean Use3rdPageTransparencyInPortrait
        {
            get
            {
                return GetValueOrDefault<Boolean>(USE_3RD_PAGE_TRANSPARENCY_IN_PORTRAIT_KEY, false);
            }
            set
            {
                // Saving comes before raising. The event fires only when the value is set to
                // false, and it fires on every such assignment even if the value was already
                // false; turning the setting on raises nothing.
                SaveValue(USE_3RD_PAGE_TRANSPARENCY_IN_PORTRAIT_KEY, value);
                if (!value)
                {
                    OnThirdPageTransparencyOff();
                }
            }
        }

        public string CurrentVoiceId
        {
            get
            {
                // Stored as plain text with no event; matching the Id to an available voice is not
                // done here.
                return GetValueOrDefault<String>(TTS_VOICE_KEY, "");
            }
            set
            {
                SaveValue(TTS_VOICE_KEY, value);
            }
        }

        public bool IsPriceInfoDownloaded
        {
            get
            {
                return GetValueOrDefault<Boolean>(IS_PRICE_INFO_DOWNLOADED_KEY, false);
            }
            set
            {
                SaveValue(IS_PRICE_INFO_DOWNLOADED_KEY, value);
            }
        }

        public bool IsPaidApp
        {
            get
            {
                // Defaults to true, unlike the flags around it, so the app reads as paid until a
                // false value is saved.
                return GetValueOrDefault<Boolean>(IS_PAID_APP_KEY, true);
            }
            set
            {
                SaveValue(IS_PAID_APP_KEY, value);
            }
        }

        public bool UserSawTrialAppSharingOffer
        {
            get
            {
                return GetValueOrDefault<Boolean>(USER_SAW_TRIAL_APP_SHARING_OFFER_KEY, false);
            }
            set
            {
                SaveValue(USER_SAW_TRIAL_APP_SHARING_OFFER_KEY, value);
            }
        }
    }
}
