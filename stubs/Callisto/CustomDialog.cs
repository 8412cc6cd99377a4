// Stand-in for Callisto's CustomDialog (the Callisto library is not served by any package
// registry): a full-window dialog with a title band over the app, holding the content it is given.
// Only the members the app calls are here.

using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Callisto.Controls
{
	public class CustomDialog : ContentControl
	{
		private bool _built;

		public string Title { get; set; }

		public Visibility BackButtonVisibility { get; set; }

		/// <summary>
		/// Opening lays the title and the content out in a band across the window, over a dimmed
		/// background; closing hides the dialog.
		/// </summary>
		public bool IsOpen
		{
			get { return Visibility == Visibility.Visible; }
			set
			{
				if (value && !_built)
				{
					_built = true;
					var body = (UIElement)Content;
					Content = null;
					var band = new StackPanel { Background = Background, VerticalAlignment = VerticalAlignment.Center, Padding = new Thickness(120, 20, 120, 20) };
					band.Children.Add(new TextBlock { Text = Title ?? "", Foreground = Foreground, FontSize = 26.667 });
					band.Children.Add(body);
					var bounds = Window.Current.Bounds;
					var overlay = new Grid { Width = bounds.Width, Height = bounds.Height, Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0)) };
					overlay.Children.Add(band);
					Content = overlay;
				}
				Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}
	}
}
