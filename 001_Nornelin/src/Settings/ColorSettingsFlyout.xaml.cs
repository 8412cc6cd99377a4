/*
 * Previews and applies the reader's color theme in a settings flyout. On load it builds six fixed
 * themes on the UI dispatcher and preselects the one whose colors match the stored
 * ContentSettings. It also styles a sample text block with the stored font, colors and background
 * image. Picking a theme only updates the preview and sets a flag; the theme is written to
 * ContentSettings when the hosting Popup closes. The background-image buttons change
 * ContentSettings at once and refresh the preview.
 */
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Nornelin.Common;
using Nornelin.Localization;
using Nornelin.Settings;
using Reader.Shared.Objects;
using Reader.Shared.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Nornelin.Settings {
    public sealed partial class ColorSettingsFlyout : LayoutAwarePage, INotifyPropertyChanged {
        public ColorSettingsFlyout()
        {
            InitializeComponent();
            // Setup waits for Loaded because LoadedHandler needs Parent to be the hosting Popup by
            // then.
            Loaded += LoadedHandler;
        }

        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Set only by ThemeChangedHandler, so opening and closing the flyout without choosing a
		/// theme saves nothing.
		/// </summary>
		private bool changesDone = false;
		private const int ContentAnimationOffset = 100;
		private string textColor;
		private string backColor;

		private async void LoadedHandler(object sender, RoutedEventArgs e)
        {
            await LoadSettings();
			(this.Parent as Popup).Closed += FlyoutClosedHandler; 
			UpdateSampleBackgroundImage();
		}

		private void UpdateSampleBackgroundImage()
		{
			// A null or empty BackgroundImage shows the bundled placeholder; otherwise the stored
			// image URI is loaded.
			SampleBackImage.Source = string.IsNullOrEmpty(ContentSettings.Instance.BackgroundImage) ?
				new BitmapImage(new Uri("ms-appx:///Images/EmptySampleBackImage.jpg")) : GetPageBackgroundSample();
		}

		private BitmapImage GetPageBackgroundSample()
		{
			return new BitmapImage(new Uri(ContentSettings.Instance.BackgroundImage));
		}

		public string TextColor
		{
			get { return textColor; }
			set
			{
				textColor = value;
				OnPropertyChanged("TextColor");
				// The setter also pushes the color into the sample text, so the bound value and
				// the preview change together.
				sampleTextBlock.Foreground = new SolidColorBrush(ColorConverter.HexStringToColor(value));
			}
		}

		public string BBackColor
		{
			get { return backColor; }
			set
            {
                backColor = value;
				OnPropertyChanged("BBackColor");
                // The sample background is rebuilt on every change, because the result depends on
                // both this color and the stored background image.
                UpdateSampleTextBlockBackground();
			}
		}

		/// <summary>
		/// Picks an image brush or a solid color for the sample. For example, with an image set and
		/// "#ffffff", the image is shown; with "#2a2928" or "#000000", a solid color is used even
		/// if an image is set.
		/// </summary>
		private void UpdateSampleTextBlockBackground()
		{
			//Special cases for the hardcoded backgrounds: it is hard to tell whether "#000000"
			//is chosen for a background with no background image or whether the black
			//background is chosen.
			if (!string.IsNullOrEmpty(ContentSettings.Instance.BackgroundImage)
				&& BBackColor != "#2a2928" && BBackColor != "#000000")
			{
				// Decoding at a width of 768 pixels keeps the preview image small.
				sampleBlockBase.Background = new ImageBrush
				{
					Stretch = Stretch.UniformToFill,
					ImageSource = new BitmapImage(new Uri(ContentSettings.Instance.BackgroundImage))
                    {
                        DecodePixelWidth = 768
                    }
				};
			}
			else
			{
				sampleBlockBase.Background = new SolidColorBrush(ColorConverter.HexStringToColor(BBackColor));
			}
		}

		private async Task LoadSettings()
        {
			// The delegate is synchronous, so awaiting RunAsync returns after all of this setup
			// has run on the UI thread.
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
			{
				// Each theme holds the page and text colors plus the gradient and cover-shadow
				// values that SaveSettings copies into ContentSettings.
				var themes = new ColorTheme[]
				{            
					new ColorTheme
					{
						Name = AppResourceManager.Current.GetString("ColorSettings_Theme_White"),
						Background = "#ffffff",
						Foreground = "#000000",
						Gradient = "#676767",
						GradientBorder = "#999999",
						LightGradient="#ffffff",
						TransparentGradient="#00ffffff",
						CoverShadowOpacity=0.4
					},
					new ColorTheme
					{
						Name = AppResourceManager.Current.GetString("ColorSettings_Theme_Silver"),
						Background = "#cecece",
						Foreground = "#000000",
						Gradient = "#676767",
						GradientBorder = "#999999",
						LightGradient="#ffffff",
						TransparentGradient="#00ffffff",
						CoverShadowOpacity=0.4
					},
					new ColorTheme
					{
						Name = AppResourceManager.Current.GetString("ColorSettings_Theme_Sepia"),
						Background = "#f5deb3",
						Foreground = "#000000",
						Gradient = "#663d00",
						GradientBorder = "#998250",
						LightGradient="#ffffff",
						TransparentGradient="#00ffffff",
						CoverShadowOpacity=0.4
					},
					new ColorTheme
					{
						Name = AppResourceManager.Current.GetString("ColorSettings_Theme_Sepia2"),
						Background = "#fbf0d9",
						Foreground = "#5f4b32",
						Gradient = "#663d00",
						GradientBorder = "#998250",
						LightGradient="#ffffff",
						TransparentGradient="#00ffffff",
						CoverShadowOpacity=0.4
					},
					new ColorTheme
					{
						Name = AppResourceManager.Current.GetString("ColorSettings_Theme_Night"),
						Background = "#000000",
						Foreground = "#aeaead",
						Gradient = "#000000",
						GradientBorder = "#000000",
						LightGradient="#767676",	
						TransparentGradient="#000000",
						CoverShadowOpacity=0.8
					},
					new ColorTheme
					{
						Name = AppResourceManager.Current.GetString("ColorSettings_Theme_Night2"),
						Background = "#2a2928",
						Foreground = "#aeaead",
						Gradient = "#2a2928",
						GradientBorder = "#2a2928",
						LightGradient="#767676",
						TransparentGradient="#2a2928",
						CoverShadowOpacity=0.8
					}
				};

				colorThemesList.ItemsSource = themes;

				// A theme matches only when background, foreground, gradient and gradient border
				// all equal the stored values. LightGradient, TransparentGradient and
				// CoverShadowOpacity are not compared. With no match, nothing is selected.
				var themesView = from theme in themes
								 where theme.Background.Equals(ContentSettings.Instance.BackgroundColor)
								   && theme.Foreground.Equals(ContentSettings.Instance.FontColor)
								   && theme.Gradient.Equals(ContentSettings.Instance.GradientColor)
								   && theme.GradientBorder.Equals(ContentSettings.Instance.GradientBorderColor)
								 select theme;
				if (themesView.Count() > 0)
				{
					colorThemesList.SelectedItem = themesView.First();
				}

				// The preview takes the stored colors directly, so it is correct even when no
				// theme matched.
				BBackColor = ContentSettings.Instance.BackgroundColor;
				TextColor = ContentSettings.Instance.FontColor;

				// Subscribed after the initial selection, so preselecting a theme does not raise
				// ThemeChangedHandler or mark a change.
				colorThemesList.SelectionChanged += ThemeChangedHandler;

				sampleTextBlock.FontSize = ContentSettings.Instance.FontSize;
				sampleTextBlock.FontFamily = ContentSettings.Instance.FontFamily;
				// Line height is the stored extra spacing plus the font size; a size of 20 with
				// spacing 8 gives 28.
				sampleTextBlock.LineHeight = ContentSettings.Instance.FontLineHeight + ContentSettings.Instance.FontSize;
            });
		}

		/// <summary>
		/// Moves the chosen theme's colors into the preview properties and marks the change for
		/// saving when the flyout closes.
		/// </summary>
		private void ThemeChangedHandler(object sender, SelectionChangedEventArgs e)
        {
			changesDone = true;
			BBackColor = (colorThemesList.SelectedItem as ColorTheme).Background;
			TextColor = (colorThemesList.SelectedItem as ColorTheme).Foreground;
        }
        
		private void FlyoutClosedHandler(object sender, object e)
		{
			if (changesDone)
			{
				// The save is queued on the dispatcher and not awaited, so it runs after the close
				// handler returns.
				Dispatcher.RunAsync(CoreDispatcherPriority.Normal, SaveSettings);
			}
		}

		/// <summary>
		/// Copies seven values from the selected theme. The notification comes last, so listeners
		/// see every value already updated.
		/// </summary>
		private void SaveSettings()
		{
			ContentSettings.Instance.CoverShadowOpacity = (colorThemesList.SelectedItem as ColorTheme).CoverShadowOpacity;
			ContentSettings.Instance.LightGradientColor = (colorThemesList.SelectedItem as ColorTheme).LightGradient;
			ContentSettings.Instance.TransparentGradientColor = (colorThemesList.SelectedItem as ColorTheme).TransparentGradient;
			ContentSettings.Instance.GradientBorderColor = (colorThemesList.SelectedItem as ColorTheme).GradientBorder;
			ContentSettings.Instance.GradientColor = (colorThemesList.SelectedItem as ColorTheme).Gradient;
			ContentSettings.Instance.BackgroundColor = (colorThemesList.SelectedItem as ColorTheme).Background;
			ContentSettings.Instance.FontColor = (colorThemesList.SelectedItem as ColorTheme).Foreground;
			ContentSettings.Instance.NotifySettingsAreSaved();
        }

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void MySettingsBackClicked(object sender, RoutedEventArgs e)
		{
			var popup = Parent as Popup;
			if (popup != null)
			{
				// Closing the Popup raises its Closed event, which triggers the save logic above.
				popup.IsOpen = false;
			}
			// Unless the app is snapped, the system settings pane is shown again so the user
			// returns to it.
			if (ApplicationView.Value != ApplicationViewState.Snapped)
			{
				Windows.UI.ApplicationSettings.SettingsPane.Show();
			}
		}
		private void ChoosePreloadedImageHandler(object sender, RoutedEventArgs e)
		{
			var bgPicker = new SettingsUIManager().ShowBackgroundsPicker();
			// Both previews are refreshed whenever the picker reports a new background.
			bgPicker.BackgroundChanged += (s,e1) =>
				{
					this.UpdateSampleBackgroundImage();
					this.UpdateSampleTextBlockBackground();
				};
		}

		private void RemoveBackgroundClickHandler(object sender, RoutedEventArgs e)
		{
			// An empty value makes both previews fall back to the placeholder image and a solid
			// background color.
			ContentSettings.Instance.BackgroundImage = "";
			UpdateSampleBackgroundImage();
			UpdateSampleTextBlockBackground();
		}
    }
}
