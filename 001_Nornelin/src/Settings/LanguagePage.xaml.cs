/*
 * Settings page that lets the user pick the app's display language from a fixed list and applies
 * it through ApplicationLanguages.PrimaryLanguageOverride. On Loaded it fills the list and selects
 * the entry matching the current override, and only then subscribes to SelectionChanged. Each
 * selection writes the override immediately and records whether it differs from the value seen at
 * load. When the hosting Popup closes, app resources are reloaded only if that flag is set.
 */
using Nornelin.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Globalization;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace Nornelin.Settings
{
    // страница настройки языка приложения
    public sealed partial class LanguagePage : LayoutAwarePage
    {
        /// <summary>
        /// A list item: Tag is the value written to PrimaryLanguageOverride, and DisplayName is the
        /// text shown.
        /// </summary>
        public class Language
        {
            public string Tag { get; set; }
            public string DisplayName { get; set; }
        }

        private List<Language> availableLanguages;
        private bool isLanguageChanged = false;
        public LanguagePage()
        {
            this.InitializeComponent();
        }

        #region Event handlers

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            PopulateLanguages();
            SetSelectedItem();

            // The handler is subscribed after the initial selection is made, so the selection set
            // by SetSelectedItem does not run LanguageChangedHandler or mark a change.
            languagesList.SelectionChanged += this.LanguageChangedHandler;

            // Requires the page to be hosted directly in a Popup, because the cast result is used
            // without a check.
            var parentPopup = this.Parent as Popup;
            parentPopup.Closed += this.PopupClosedHandler;
        }

        private string initialLanguage;
        private void PopupClosedHandler(object sender, object e)
        {
            if (isLanguageChanged)
            {
                Localization.AppResourceManager.Current.ReloadResources();
            }
        }

        private List<Language> AvailableLanguages
        {
            get
            {
                // The list is built once and cached. The first entry's label is read from
                // resources at first access, in whatever language is current then.
                if (this.availableLanguages == null)
                {
                    this.availableLanguages = new List<Language>();
                    this.availableLanguages.Add(new Language { Tag = "", DisplayName = Localization.AppResourceManager.Current.GetString("LanguagePage_SystemLanguage") });
                    this.availableLanguages.Add(new Language { Tag = "en-US", DisplayName = "English" });
                    this.availableLanguages.Add(new Language { Tag = "fr-FR", DisplayName = "Français" });
                    this.availableLanguages.Add(new Language { Tag = "ru", DisplayName = "Русский" });
                }

                return this.availableLanguages;
            }
        }

        private void PopulateLanguages()
        {
            this.languagesList.ItemsSource = this.AvailableLanguages;
        }

        private void SetSelectedItem()
        {
            // This snapshot is compared against every later selection to decide whether a reload
            // is needed.
            this.initialLanguage = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride;
            if (string.IsNullOrEmpty(Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride))
            {
                this.languagesList.SelectedIndex = 0;
            }
            else
            {
                // The Tag must equal the override exactly. An override of "ru" selects Русский,
                // but "ru-RU" matches nothing and leaves the list with no selection.
                var matches = from selection in AvailableLanguages
                              where selection.Tag.Equals(Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride)
                              select selection;

                if (matches.Count() > 0)
                {
                    this.languagesList.SelectedItem = matches.First();
                }
            }
        }

        private void LanguageChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            // The override is written on every selection rather than when the popup closes.
            Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride = (this.languagesList.SelectedItem as Language).Tag;
            // Returning to the original choice clears the flag. Starting at fr-FR, picking ru sets
            // it; picking fr-FR again resets it, so closing reloads nothing.
            if (Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride != this.initialLanguage)
            {
                this.isLanguageChanged = true;
            }
            else
            {
                this.isLanguageChanged = false;
            }
        }

        /// <summary>
        /// Closes the hosting Popup, then reopens the settings pane unless the view is snapped,
        /// matching the formatting flyout's back handler.
        /// </summary>
        void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            Popup parentPopup = this.Parent as Popup;
            if (parentPopup != null)
            {
                parentPopup.IsOpen = false;
            }

            // Если приложение не в прикреплённом режиме, снова показываем панель настроек.
            if (ApplicationView.Value != ApplicationViewState.Snapped)
            {
                Windows.UI.ApplicationSettings.SettingsPane.Show();
            }
        }

        #endregion
    }
}
