using System.Windows.Media;

namespace Utility
{
    /// <summary>
    /// Colours are kept as "#RRGGBB" text, the form the marquee table stores.
    /// </summary>
    public static class ColorUtility
    {
        public static Brush StringToBrush(string color)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }

        public static string ColorToString(System.Drawing.Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
