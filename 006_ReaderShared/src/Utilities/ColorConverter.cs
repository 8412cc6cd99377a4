using System;
using System.Globalization;
using Windows.UI;

namespace Reader.Shared.Utilities
{
    public static class ColorConverter
    {
        /// <summary>
        /// "#rrggbb" gives an opaque colour, "#aarrggbb" one with its own alpha.
        /// </summary>
        public static Color HexStringToColor(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 6)
                hex = "ff" + hex;
            uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color { A = (byte)(argb >> 24), R = (byte)(argb >> 16), G = (byte)(argb >> 8), B = (byte)argb };
        }
    }
}
