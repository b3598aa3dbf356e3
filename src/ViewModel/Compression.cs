/*
 * Compression levels in which Maximum is 1 and Normal is 2, so numeric order does not rank
 * strength.
 */
namespace SyviZa.ViewModel {
    public enum Compression    {
        None,
        Maximum,
        Normal
    }
}
