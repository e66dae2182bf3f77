/*
 * Groups per-screen display flags for logo, media, marquee and zone content, marquee variables,
 * and a thumbnail Image.
 */
using System.Windows.Controls;
using System.Windows;

namespace DS_Lite_WPF
{
    public class State
    {
        #region Property

        public bool LogoNow { get; set; }
        public bool MediaNow { get; set; }
        public bool MarqueeNow { get; set; }
        public bool ZoneNow { get; set; }
        public string MarqueeVariables { set; get; }
        public Image Thumbnail { get; set; }

        #endregion

        #region Constructor

        public State()
        {
            // The flag constructor chains to this one, so every State starts with a new thumbnail
            // that is hidden.
            Thumbnail = new Image();
            Thumbnail.Visibility = Visibility.Hidden;
        }

        public State(bool logoNow, bool mediaNow, bool marqueeNow, bool zoneNow)
            : this()
        {
            LogoNow = logoNow;
            MediaNow = mediaNow;
            MarqueeNow = marqueeNow;
            ZoneNow = zoneNow;
        }

        #endregion
    }
}
