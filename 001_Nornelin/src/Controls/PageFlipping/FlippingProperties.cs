/*
 * Declares the attached dependency properties that the page-flipping code stores on its elements:
 * the place of a page grid, a text block's start index and content index, extra formatting
 * information, and the element a timeline animates. There are no CLR wrappers, so callers set and
 * read the values with SetValue and GetValue directly, as FlippingProcessor does for
 * PagePlaceProperty. Each property is registered with a null default.
 */
using Reader.Functional.Processors;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Animation;

namespace Nornelin.Controls.PageFlipping
{
    public class FlippingProperties
    {
        public static readonly DependencyProperty PagePlaceProperty =
            DependencyProperty.Register(
            "PagePlace", typeof(PagePlace), typeof(Grid), new PropertyMetadata(null));

        public static readonly DependencyProperty PageStartIndexProperty =
            DependencyProperty.Register(
            "PageStartIndex", typeof(int), typeof(RichTextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty ContentIndexProperty =
            DependencyProperty.Register(
            "ContentIndex", typeof(int), typeof(RichTextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty AdditionalInfoProperty =
            DependencyProperty.Register(
            "AdditionalInfo", typeof(FormattingInfo), typeof(FrameworkElement), new PropertyMetadata(null));

        public static readonly DependencyProperty AnimatedObject =
            DependencyProperty.Register(
            "AnimatedObject", typeof(FrameworkElement), typeof(Timeline), new PropertyMetadata(null));
    }
}
