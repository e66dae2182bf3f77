using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Utility
{
    /// <summary>
    /// The text that the editor and the player send each other with WM_COPYDATA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string lpData;
    }

    public static class WindowCommunicationUtility
    {
        public const int WM_COPYDATA = 0x004A;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessageInt(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// The main window handle of the first process with that name that has one, or 0.
        /// </summary>
        public static int GetProcessHandle(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    return process.MainWindowHandle.ToInt32();
                }
            }
            return 0;
        }

        public static int SendMessage(int hWnd, int msg, int wParam, ref COPYDATASTRUCT lParam)
        {
            return SendMessageInt(new IntPtr(hWnd), msg, new IntPtr(wParam), ref lParam);
        }

        public static int SendMessage(int hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam)
        {
            return SendMessageInt(new IntPtr(hWnd), msg, wParam, ref lParam);
        }
    }
}
