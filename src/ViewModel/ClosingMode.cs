/*
 * Closing modes numbered 0 to 2; Quit is 0, so an unset field means Quit.
 */
namespace SyviZa.ViewModel {
    public enum ClosingMode {
        Quit,
        BackgroundQuit,
        Kill
    }
}
