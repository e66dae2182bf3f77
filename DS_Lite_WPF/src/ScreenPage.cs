/*
 * Adds to the ScreenPage class a marquee-type test for playlist items, registry key path strings
 * for 64-bit and 32-bit views, a display label, and delegate types for callbacks.
 */
using System.Windows.Controls;

using Bindings;

namespace DS_Lite_WPF
{
    public partial class ScreenPage : Page
    {
        #region Methods

        /// <summary>
        /// Compares lowercased Type, so "Marquee" or "MARQUEE" match; a null item or Type throws.
        /// </summary>
        static bool IsMarqueeItem(PlaylistItem p_item)
        {
            return p_item.Type.ToLower() == "marquee";
        }

        #endregion

        #region Members

        /// <summary>
        /// Each pair has a Wow6432Node path, the registry view 32-bit programs see on 64-bit
        /// Windows, and a native path.
        /// </summary>
        static private string m_regDorriVio_64 = "SOFTWARE\\Wow6432Node\\GorillaDorriVio";
        static private string m_regDorriVio_32 = "SOFTWARE\\GorillaDorriVio";
        static private string m_regSystem_64 = @"SOFTWARE\Wow6432Node\Microsoft\Temp";
        static private string m_regSystem_32 = @"SOFTWARE\Microsoft\Temp";

        static private string DisplayVersion = "v1.9";

        #endregion

        #region Delegates

        public delegate void AccessListBoxItemEventHandler();

        public delegate void ClosePlayButtonEventHandler();

        public delegate void CompleteListBoxItemThumbnailDelegate();

        public delegate void RefreshListBoxItemThumbnailDelegate(Bindings.MeterialItem item);

        public delegate void UpdateOptionWindowEventHandler();

        #endregion
    }
}
