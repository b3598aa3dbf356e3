/*
 * Offers two case-handling choices; Auto is 0, the value of any unset field.
 */
namespace SyviZa.ViewModel {
    public enum CaseDetection {
        Auto,
        Ignore
    }
}
