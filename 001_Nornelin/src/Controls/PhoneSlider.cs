/*
 * Clips a Slider to its own size, widened by 12 pixels before and after along its orientation
 * axis, and sets a uniform margin of 10 on each resize.
 */
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Nornelin.Controls
{
    public class PhoneSlider : Slider
    {
        private void PhoneSlider_SizeChanged(object sender, SizeChangedEventArgs e)
		{
            // Zero-sized layouts are skipped, leaving the previous clip and margin unchanged.
            if (e.NewSize.Width > 0)
                if (e.NewSize.Height > 0)
                {
                    var rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);

                    if (this.Orientation == Orientation.Horizontal)
                    {
                        // For a 200-wide slider the clip spans x from -12 to 212, so content
                        // reaching past both ends stays visible while height is clipped exactly.
                        rect.X = rect.X - 12;
                        rect.Width = rect.Width + 24;
                        this.Margin = new Thickness(10);
                    }
                    else
                    {
                        rect.Y = rect.Y - 12;
                        rect.Height = rect.Height + 24;
                        this.Margin = new Thickness(10);
                    }

                    var geometry = new RectangleGeometry();
                    geometry.Rect = rect;
                    this.Clip = geometry;
                }
		}
	}
}
