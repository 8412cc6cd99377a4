/*
 * Lists the font families installed on the system through DirectWrite, naming each in the current
 * culture's language where possible, and returns them sorted by name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SharpDX.DirectWrite;

namespace Nornelin.Settings
{
    public class InstalledFont
    {
        public string Name
        {
            get;
            set;
        }
        public static List<InstalledFont> GetFonts()
        {
            var result = new List<InstalledFont>();
            var factory = new Factory();
            FontCollection fontCollection = factory.GetSystemFontCollection(false);
            int familyCount = fontCollection.FontFamilyCount;
            for (int i = 0; i < familyCount; ++i)
            {
                FontFamily fontFamily = fontCollection.GetFontFamily(i);
                LocalizedStrings names = fontFamily.FamilyNames;
                int index;
                // The name is looked up first in the current culture, then in "en-us", and
                // otherwise the first localized name at index 0 is used.
                if (!names.FindLocaleName(CultureInfo.CurrentCulture.Name, out index))
                {
                    if (!names.FindLocaleName("en-us", out index))
                    {
                        index = 0;
                    }
                }
                string name = names.GetString(index);
                result.Add(new InstalledFont { Name = name });
            }
            // The sort is by name with the default string comparer, and duplicate names are kept.
            return result.OrderBy(font => font.Name).ToList();
        }
    }
}
