namespace SyviZa.Tools
{
  /// <summary>
  /// Whether the high contrast palette is in use. Palette.InitColors sets the flag in each of its
  /// branches; the views read it.
  /// </summary>
  public class HighContrastHelper
  {
    public static HighContrastHelper Instance { get; } = new HighContrastHelper();

    public bool IsHighContrast { get; set; }
  }
}
