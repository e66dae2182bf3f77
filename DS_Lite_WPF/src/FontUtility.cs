using System.Collections;
using System.Windows.Media;

namespace Utility
{
    public static class FontUtility
    {
        /// <summary>
        /// The names of the font families installed on this machine, sorted.
        /// </summary>
        public static ArrayList GetAllFontFamilies()
        {
            ArrayList fonts = new ArrayList();
            foreach (FontFamily family in Fonts.SystemFontFamilies)
            {
                fonts.Add(family.Source);
            }
            fonts.Sort();
            return fonts;
        }
    }
}
