using System.IO;

namespace Utility
{
    public static class FileUtility
    {
        /// <summary>
        /// The stored media type of a file by its extension: "video" (mp4, wm, wmv, avi, mpg, mpeg),
        /// "image" (jpg, jpeg, png, gif, tif, tiff, bmp), otherwise "unknown".
        /// </summary>
        public static string FileNameToDsType(string fileName)
        {
            switch ((Path.GetExtension(fileName) ?? "").ToLowerInvariant())
            {
                case ".mp4":
                case ".wm":
                case ".wmv":
                case ".avi":
                case ".mpg":
                case ".mpeg":
                    return "video";
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".gif":
                case ".tif":
                case ".tiff":
                case ".bmp":
                    return "image";
                default:
                    return "unknown";
            }
        }
    }
}
