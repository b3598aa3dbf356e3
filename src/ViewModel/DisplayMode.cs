/*
 * Four display modes; Default is 0, so an unset field holds Default.
 */
namespace SyviZa.ViewModel {
    public enum DisplayMode {
        Default,
        Outlines,
        Thumbnails,
        FullScreen
    }
}
