/*
 * Describes one screen entry as plain mutable data: position and size as integers, several flags
 * and display strings, none validated or derived here.
 */
namespace Bindings
{
    public class ScreenItem {
        public string ID { get; set; }
        public string Type { get; set; }
        public string MonitorName { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        /// <summary>
        /// Width and Height accept any integer, including zero or negative; Resolution is a
        /// separate string not kept in step with them.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public string AudioPath { get; set; }
        public bool IsBackgroundMusicOpened { get; set; }
        public bool IsDataLoaded { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsPlayOut { get; set; }
        public string Lang { get; set; }
        public int LayoutType { get; set; }
        public int SubType { get; set; }
        public string Resolution { get; set; }
        public string Status { get; set; }
        public string DisplayText { get; set; }
        public string TextColorInScreenPage { get; set; }
        public string TextColorInComboBox { get; set; }
    }
}
