/*
 * Lets the user adjust reading font size, line spacing and font family, previewing each change on
 * a sample text block and writing to the shared ContentSettings singleton only when the hosting
 * popup closes. Once loaded, the page fills its sliders and font list from the current settings
 * and then subscribes to their change events, so only user edits set changesDone. It then hooks
 * the parent Popup's Closed event, where SaveSettings copies the control values back if anything
 * changed.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources.Core;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.ViewManagement;

using Nornelin.Common;
using System.CodeDom.Compiler;

using Windows.UI.ApplicationSettings;
using Callisto.Controls;

namespace Nornelin.Settings
{
    public sealed partial class SettingsFlyout : LayoutAwarePage
    {
        public SettingsFlyout()
        {
            InitializeComponent();
            Loaded += LoadedHandler;
        }

        private const int ContentAnimationOffset = 100;

        /// <summary>
        /// Set by any user edit to a slider or the font list; decides whether closing the popup
        /// saves anything.
        /// </summary>
        private bool changesDone = false;

     

        private void FlyoutClosedHandler(object sender, object e)
        {
            if (changesDone)
            {
                // Saving is queued on the UI dispatcher because SaveSettings reads control values.
                this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, SaveSettings);
            }
        }

        private async void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // The Closed hook is attached only when the page's direct parent is a Popup; otherwise
            // closing never saves.
            await LoadSettings();
            var popup = this.Parent as Popup;
            if (popup != null)
            {
                popup.Closed += FlyoutClosedHandler;
            }
        }

        private async Task LoadSettings()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Each slider gets its stored value before its ValueChanged handler is attached,
                // so loading does not count as a user change.
                fontSizeSlider.Value = ContentSettings.Instance.FontSize;
                // The line spacing slider still holds its old value here;
                // UpdateFontLineHeightBlock below recomputes the preview once it is loaded.
                UpdateFontSizeBlock();
                fontSizeSlider.ValueChanged += FontSizeSliderValueChangedHandler;
                fontLineHeightSlider.Value = LoadingLineHeightValue;
                UpdateFontLineHeightBlock();
                fontLineHeightSlider.ValueChanged += FontLineHeightSliderValueChangedHandler;

                var installedFonts = InstalledFont.GetFonts();
                installedFontsList.ItemsSource = installedFonts;
                // The stored family is matched to an installed font by exact name; with no match
                // nothing is selected, and SaveSettings then leaves the stored family unchanged.
                var selectedFonts = installedFonts.Where(font => font.Name.Equals(ContentSettings.Instance.FontFamily.Source));
                if (selectedFonts.Count() > 0)
                {
                    installedFontsList.SelectedItem = selectedFonts.First();
                }
                sampleTextBlock.FontFamily = ContentSettings.Instance.FontFamily;
                installedFontsList.SelectionChanged += FontSelectionChangedHandler;
            });
        }

        void FontSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            changesDone = true;
            sampleTextBlock.FontFamily = new FontFamily(((InstalledFont)installedFontsList.SelectedItem).Name);
        }

        void FontLineHeightSliderValueChangedHandler(object sender, RangeBaseValueChangedEventArgs e)
        {
            changesDone = true;
            UpdateFontLineHeightBlock();
        }

        void FontSizeSliderValueChangedHandler(object sender, RangeBaseValueChangedEventArgs e)
        {
            changesDone = true;
            UpdateFontSizeBlock();
        }

        private void UpdateFontSizeBlock()
        {
            fontSizeBlock.Text = ((int)(fontSizeSlider.Value)).ToString();
            sampleTextBlock.FontSize = fontSizeSlider.Value;
            // The preview line height is the spacing slider added to the font size, for example
            // size 20 with spacing 5 gives 25.
            sampleTextBlock.LineHeight = LineHeightValue + fontSizeSlider.Value;
        }

        private void UpdateFontLineHeightBlock()
        {
            fontLineHeightBlock.Text = ((int)(DisplayLineHeightValue)).ToString();
            sampleTextBlock.LineHeight = LineHeightValue + fontSizeSlider.Value;            
        }

        private double DisplayLineHeightValue
        {
            get { return fontLineHeightSlider.Value; }
        }

        private double LoadingLineHeightValue
        {
            get { return ContentSettings.Instance.FontLineHeight; }
        }

        private double LineHeightValue
        {
            get { return fontLineHeightSlider.Value; }
        }

        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            var parent = this.Parent as Popup;
            if (parent != null)
            {
                parent.IsOpen = false;
            }
            // The system settings pane is reopened only when the app is not snapped.
            if (ApplicationView.Value != ApplicationViewState.Snapped)
            {
                 SettingsPane.Show();
            }
        }

        private void SaveClickHandler(object sender, RoutedEventArgs e)
        {
            
        }

        private void SaveSettings()
        {
            ContentSettings.Instance.FontSize = fontSizeSlider.Value;
            var selectedFont = installedFontsList.SelectedItem as InstalledFont;
            if (selectedFont != null)
            {
                ContentSettings.Instance.FontFamily = new FontFamily(selectedFont.Name);
            }
            ContentSettings.Instance.FontLineHeight = LineHeightValue;
            ContentSettings.Instance.NotifySettingsAreSaved();
        }
    }
}
