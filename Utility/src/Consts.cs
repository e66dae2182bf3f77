namespace Misc
{
    public static class Consts
    {
        public const int WM_COPYDATA = Utility.WindowCommunicationUtility.WM_COPYDATA;
    }

    /// <summary>
    /// The window messages the editor sends the player; the player handles WM_COPYDATA.
    /// </summary>
    public enum MessageCodeType
    {
        LPARAM_INFO_TEXT = Consts.WM_COPYDATA
    }

    public enum ItemType
    {
        Video,
        Image,
        Marquee
    }

    public static class ItemTypeExtensions
    {
        /// <summary>
        /// The type as the playlist stores it: "video", "image" or "marquee".
        /// </summary>
        public static string ConvertToString(this ItemType type)
        {
            return type.ToString().ToLowerInvariant();
        }
    }
}
