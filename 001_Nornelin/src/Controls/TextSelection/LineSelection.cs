/*
 * Pairs a line's Grid with the rectangle of its selected area.
 */
using Windows.Foundation;
using Windows.UI.Xaml.Controls;

namespace Nornelin.Controls.TextSelection
{
    public class LineSelection
    {
        public Grid Line { get; set; }

        public Rect SelectedArea { get; set; }
    }
}
