/*
 * Holds a clip identifier, its type and an integer Seq as settable properties with no checks.
 */
namespace Bindings {
    public class PlaylistItem
    {
        public string ClipID { get; set; }
        public string Type { get; set; }
        public int Seq { get; set; }
    }
}
