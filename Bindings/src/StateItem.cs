/*
 * Wraps a single IsGray flag, which stays false until a caller sets it.
 */
namespace Bindings {
    public class StateItem
    {
        public bool IsGray { get; set; }
    }
}
