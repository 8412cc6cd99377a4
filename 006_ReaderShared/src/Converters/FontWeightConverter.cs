/*
 * Converts font weights to and from their string names so a weight can be stored as text and
 * restored later. ToFontWeightSerialized checks the value against nine named weights in turn, and
 * ToFontWeight maps the same nine names back. Anything outside that list falls back to Normal in
 * both directions, so only these ten weights survive a round trip.
 */
using System;
using Windows.Data.Json;
using Windows.UI.Text;
using Windows.UI.Xaml.Data;

namespace Reader.Shared.Converters
{
    public class FontWeightConverter
    {
        public string ToFontWeightSerialized(FontWeight fontWeight)
        {
            // The checks run in order and the first match wins. A weight equal to none of them,
            // such as a custom 450, reaches the final return.
            if (fontWeight.Equals(FontWeights.Bold))
            {
                return "Bold";
            }
            if (fontWeight.Equals(FontWeights.Black))
            {
                return "Black";
            }
            if (fontWeight.Equals(FontWeights.ExtraBlack))
            {
                return "ExtraBlack";
            }
            if (fontWeight.Equals(FontWeights.ExtraBold))
            {
                return "ExtraBold";
            }
            if (fontWeight.Equals(FontWeights.ExtraLight))
            {
                return "ExtraLight";
            }
            if (fontWeight.Equals(FontWeights.Light))
            {
                return "Light";
            }
            if (fontWeight.Equals(FontWeights.Medium))
            {
                return "Medium";
            }
            if (fontWeight.Equals(FontWeights.SemiBold))
            {
                return "SemiBold";
            }
            if (fontWeight.Equals(FontWeights.Thin))
            {
                return "Thin";
            }
            // Normal itself and every unlisted weight end up here. ToFontWeight turns this name
            // back into FontWeights.Normal.
            return "Normal";
        }
        public FontWeight ToFontWeight(string name)
        {
            // Matching is case-sensitive, so "bold" goes to the default branch and becomes Normal.
            switch (name)
            {
                case "Bold":
                    return FontWeights.Bold;
                case "Black":
                    return FontWeights.Black;
                case "ExtraBlack":
                    return FontWeights.ExtraBlack;
                case "ExtraBold":
                    return FontWeights.ExtraBold;
                case "ExtraLight":
                    return FontWeights.ExtraLight;
                case "Light":
                    return FontWeights.Light;
                case "Medium":
                    return FontWeights.Medium;
                case "SemiBold":
                    return FontWeights.SemiBold;
                case "Thin":
                    return FontWeights.Thin;
                // Covers null, "Normal" and any unknown or differently cased name.
                default:
                    return FontWeights.Normal;

            }

        }
    }
}
