/*
 * Font choices numbered 0 to 8 in order, with Arial at 0 as the default.
 */
namespace SyviZa.ViewModel {
    public enum FontName {        // WPF location
        Arial,
        ArialUnicodeMS,
        Calibri,
        CourierNew,
        Georgia,
        Tahoma,
        TimesNewRoman,
        Trebuchet,
        Verdana
    }
}
