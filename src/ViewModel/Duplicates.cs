/*
 * Three ways of handling duplicates; Ignore is 0, the value of any unset field.
 */
namespace SyviZa.ViewModel {
    public enum Duplicates {
        Ignore,
        FlagInFolder,
        FlagAll
    }
}
