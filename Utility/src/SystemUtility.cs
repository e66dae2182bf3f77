/*
 * Each pair of methods switches one setting off and back on: the screen-saver flag through
 * SystemParametersInfo, and the display-required state through SetThreadExecutionState.
 */
using System;
using System.Runtime.InteropServices;

namespace Utility
{
    /// <summary>
    /// Keeps the screen saver and the monitors' power saving away while the players play.
    /// </summary>
    public static class SystemUtility
    {
        /// <summary>
        /// These are the values of the Win32 constants with the same names.
        /// </summary>
        private const uint SPI_SETSCREENSAVEACTIVE = 0x0011;
        private const uint SPIF_SENDWININICHANGE = 0x0002;
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint action, uint param, IntPtr vparam, uint winIni);

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);

        public static void DisableScreensaver()
        {
            // SPIF_SENDWININICHANGE broadcasts the change so that running programs see it.
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 0, IntPtr.Zero, SPIF_SENDWININICHANGE);
        }

        public static void EnableScreensaver()
        {
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 1, IntPtr.Zero, SPIF_SENDWININICHANGE);
        }

        public static void PreventMonitorPowerdown()
        {
            // ES_CONTINUOUS keeps this state until the next such call, so AllowMonitorPowerdown
            // must be called to release it.
            SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED);
        }

        public static void AllowMonitorPowerdown()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
