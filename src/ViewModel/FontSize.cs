/*
 * Each member's value is its index, so the size is the value plus six: _12 has the value 6.
 */
namespace SyviZa.ViewModel {
    public enum FontSize {       // Index position
        _6,
        _7,
        _8,
        _9,
        _10,
        _11,
        _12,
        _13,
        _14,
        _15,
        _16,
        _17,
        _18,
        _19,
        _20
    }
}
