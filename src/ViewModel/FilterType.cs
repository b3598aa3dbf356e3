/*
 * Two filter targets, with Folder as 0 and Item as 1.
 */
namespace SyviZa.ViewModel {
    public enum FilterType {
        Folder,
        Item
    }
}
