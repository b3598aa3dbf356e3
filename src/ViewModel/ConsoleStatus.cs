/*
 * Console run states numbered 0 to 4; None, 0, is the default value.
 */
namespace SyviZa.ViewModel {
    public enum ConsoleStatus {
        None,
        Running,
        Finished,
        Finalized,
        Failed
    }
}
