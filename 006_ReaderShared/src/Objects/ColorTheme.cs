#if NETFX_CORE
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
#endif

namespace Reader.Shared.Objects
{
    public class ColorTheme
    {
        public string Name { get; set; }
        public string Background { get; set; }
        public string Foreground { get; set; }
        public string Gradient { get; set; }
        public string LightGradient { get; set; }
        public string TransparentGradient { get; set; }
        public string GradientBorder { get; set; }
        public double CoverShadowOpacity { get; set; }
    }
}
