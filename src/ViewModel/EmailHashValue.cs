/*
 * Two choices of email hash source; MessageId is 0, the unset default.
 */
namespace SyviZa.ViewModel {
    public enum EmailHashValue {
        MessageId,
        RawHeader
    }
}
