/*
 * Carries the state of one MeterialItem as plain mutable data; each member is a public
 * auto-property with no checks, so related values stay consistent only if callers set them
 * together.
 */
namespace Bindings
{
    public class MeterialItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public int Seq { get; set; }
        public double TotalLength { get; set; }
        public bool IsZoneMute { get; set; }
        public bool IsBackgroundMusic { get; set; }
        public bool IsDragging { get; set; }
        public bool IsClickedBeforeDragging { get; set; }
        /// <summary>
        /// IsFirst, IsLast and IsOnlyOne are independent flags; nothing here makes IsOnlyOne imply
        /// the other two.
        /// </summary>
        public bool IsFirst { get; set; }
        public bool IsLast { get; set; }
        public bool IsOnlyOne { get; set; }
        public string Thumbnail { get; set; }
        public string FolderPath { get; set; }
        /// <summary>
        /// Duration, Minutes and Seconds are strings not derived from TotalLength, so changing one
        /// leaves the others stale.
        /// </summary>
        public string Duration { get; set; }
        public string Minutes { get; set; }
        public string Seconds { get; set; }
        public long FileSize { get; set; }
        public bool IsMute { get; set; }
        public int Angle{ get; set; }
        public string MarqueeText { get; set; }
        public string FontFamily { get; set; }
        public int FontSize { get; set; }
        public bool IsCommon { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsStrikeThrough { get; set; }
        public bool IsUnderline { get; set; }
        public int Speed { get; set; }
        public int Direction { get; set; }
        /// <summary>
        /// Colors are kept as strings and never parsed here, so any value passes through unchanged.
        /// </summary>
        public string Foreground { get; set; }
        public string Background { get; set; }
        public bool IsPlaying { get; set; }
    }
}
