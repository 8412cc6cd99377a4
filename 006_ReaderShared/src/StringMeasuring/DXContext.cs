using System.Collections.Generic;
using SharpDX.DirectWrite;

namespace Reader.Shared.StringMeasuring
{
    /// <summary>
    /// The app-wide DirectWrite factory, and one text format for each font, weight, style and
    /// size asked for.
    /// </summary>
    public class DXContext
    {
        private static readonly DXContext current = new DXContext();
        private readonly Dictionary<string, TextFormat> formats = new Dictionary<string, TextFormat>();
        private Factory factory;

        private DXContext()
        {
        }

        public static DXContext Current
        {
            get { return current; }
        }

        public Factory Factory
        {
            get { return factory ?? (factory = new Factory()); }
        }

        public TextFormat GetFormat(string fontName, Windows.UI.Text.FontWeight fontWeight, Windows.UI.Text.FontStyle fontStyle, float fontSize)
        {
            string key = fontName + "-" + fontWeight.Weight + "-" + (int)fontStyle + "-" + fontSize;
            TextFormat format;
            if (!formats.TryGetValue(key, out format))
            {
                format = new TextFormat(Factory, fontName, (FontWeight)fontWeight.Weight, (FontStyle)(int)fontStyle, fontSize);
                formats.Add(key, format);
            }
            return format;
        }
    }
}
