/*
 * Estimates the rendered size of words in a given font by measuring each character once with
 * DirectWrite and caching the result. GetWordSize splits the word into characters,
 * GetCharacterSize looks each one up in a dictionary keyed by the font settings and the character,
 * and ComputeSize lays out a character that is not yet cached through the shared DXContext. All
 * callers share one instance through Current, so the cache persists until ClearGlyphsList is
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SharpDX.DirectWrite;
using Windows.UI.Text;

namespace Reader.Shared.StringMeasuring
{
    public class StringMeasuringProcessor
    {
        string KEY_SEPARATOR = "-";
        private StringMeasuringProcessor()
        {
        }

        private static StringMeasuringProcessor current = new StringMeasuringProcessor();
        public static StringMeasuringProcessor Current
        {
            get
            {
                return current;
            }
        }
        Dictionary<string, Windows.Foundation.Size> glyphs = new Dictionary<string, Windows.Foundation.Size>();
        public void ClearGlyphsList()
        {
            glyphs.Clear();
        }
        /// <summary>
        /// Joins the settings with "-": "Segoe UI", size 14, style Normal (0), weight 400 and "a"
        /// give "Segoe UI-14-0-400-a". The size is turned into text with the current culture's
        /// formatting.
        /// </summary>
        private string GenerateGlyphKey(string fontName, double fontSize, Windows.UI.Text.FontStyle style, Windows.UI.Text.FontWeight fontWeight, string character)
        {
            StringBuilder key = new StringBuilder();
            key.Append(fontName + KEY_SEPARATOR);
            key.Append(fontSize + KEY_SEPARATOR);
            key.Append((int)style + KEY_SEPARATOR);
            key.Append(fontWeight.Weight + KEY_SEPARATOR);
            key.Append(character);
            return key.ToString();
        }
        /// <summary>
        /// Width is the sum of the characters' widths measured one at a time, and height is that of
        /// the tallest character, so spacing between neighbouring characters is not measured. An
        /// empty word gives 0 by 0. For "ab" with widths 7 and 8 and heights 18 and 19, the result
        /// is 15 by 19.
        /// </summary>
        public Windows.Foundation.Size GetWordSize(string fontName, double fontSize, Windows.UI.Text.FontStyle style, Windows.UI.Text.FontWeight fontWeight, string word)
        {
            double height = 0;
            double width = 0;
            for (int i = 0; i < word.Length; i++)
            {
                Windows.Foundation.Size letterSize = GetCharacterSize(fontName, fontSize, style, fontWeight, word[i].ToString());
                width += letterSize.Width;
                if (height < letterSize.Height)
                {
                    height = letterSize.Height;
                }
            }
            return new Windows.Foundation.Size(width, height);
        }
        private Windows.Foundation.Size GetCharacterSize(string fontName, double fontSize, Windows.UI.Text.FontStyle style, Windows.UI.Text.FontWeight fontWeight, string character)
        {
            string glyphKey = GenerateGlyphKey(fontName, fontSize, style, fontWeight, character);
            if (glyphs.ContainsKey(glyphKey))
            { 
                return glyphs[glyphKey];
            }
            else
            {
                Windows.Foundation.Size letterSize = ComputeSize(fontName, fontSize, style, fontWeight, character);
                glyphs.Add(glyphKey, letterSize);
                return letterSize;
            }
        }
        private Windows.Foundation.Size ComputeSize(string fontName, double fontSize, Windows.UI.Text.FontStyle style, Windows.UI.Text.FontWeight fontWeight, string character)
        {
            var glyphsFactory = DXContext.Current.Factory;
            var format = DXContext.Current.GetFormat(fontName, fontWeight, style, (float)fontSize);
            // A lone character is laid out in an 80 by 80 box; WidthIncludingTrailingWhitespace
            // keeps a space from measuring as zero width.
            var layout = new TextLayout(glyphsFactory, character, format, 80, 80);
            return new Windows.Foundation.Size(layout.Metrics.WidthIncludingTrailingWhitespace, layout.Metrics.Height);
        }
    }
}
