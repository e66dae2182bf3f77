using System;

namespace Utility
{
    /// <summary>
    /// Turns a length in seconds into the texts the pages show.
    /// </summary>
    public static class TimeUtility
    {
        /// <summary>
        /// "hh:mm:ss", e.g. 3725 gives "01:02:05".
        /// </summary>
        public static string SecondsToTimeString(double seconds)
        {
            long total = (long)Math.Floor(seconds);
            return string.Format("{0:00}:{1:00}:{2:00}", total / 3600, total % 3600 / 60, total % 60);
        }

        /// <summary>
        /// "mm:ss" with all the minutes first, e.g. 3725 gives "62:05".
        /// </summary>
        public static string SecondsToTimeString2(double seconds)
        {
            long total = (long)Math.Floor(seconds);
            return string.Format("{0:00}:{1:00}", total / 60, total % 60);
        }

        /// <summary>
        /// Splits total seconds into whole minutes and the seconds left, e.g. 125 gives 2 and 5.
        /// </summary>
        public static void DsConvert(double total, ref double second, ref double minute)
        {
            minute = Math.Floor(total / 60);
            second = total - minute * 60;
        }
    }
}
