namespace Bindings
{
    /// <summary>
    /// One zone of a screen. Left, Top, Width and Height are percentages of the screen.
    /// </summary>
    public class ZoneItem
    {
        public string ID { get; set; }
        public string ZoneName { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsMute { get; set; }
        public bool IsStretched { get; set; }
    }
}
