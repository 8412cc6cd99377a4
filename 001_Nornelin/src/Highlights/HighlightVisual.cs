using System.Collections.Generic;
using Reader.Shared.Utilities;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Nornelin.Highlights
{
    /// <summary>
    /// The translucent band drawn over the highlighted words of one line of a page.
    /// </summary>
    public class HighlightVisual : Grid
    {
        private string color;

        public HighlightVisual()
        {
            BlockIndexes = new List<int>();
            // Positioned by the translate transform, the first of the group.
            RenderTransform = new TransformGroup { Children = { new TranslateTransform() } };
        }

        /// <summary>
        /// The index of the highlight's first word, which identifies the highlight.
        /// </summary>
        public int AnchorIndex { get; set; }

        public List<int> BlockIndexes { get; private set; }

        public int LineIndex { get; set; }

        /// <summary>
        /// "#rrggbb" or "#aarrggbb"; the band lets the text show through.
        /// </summary>
        public string Color
        {
            get { return color; }
            set
            {
                color = value;
                Background = string.IsNullOrEmpty(value) ? null : new SolidColorBrush(ColorConverter.HexStringToColor(value)) { Opacity = 0.4 };
            }
        }
    }
}
