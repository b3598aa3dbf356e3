/*
 * Directory error kinds in which None, 0, marks no error and is the default value.
 */
namespace SyviZa.ViewModel {
    public enum DirectoryError {
        None,
        DriveInaccessible,
        Inaccessible,
        Invalid,
        Unknown,
        Unwritable
    }
}
