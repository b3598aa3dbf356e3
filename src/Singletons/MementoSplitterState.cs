/*
 * Keeps two splitter widths as strings in one shared instance that is built on first use. The
 * constructor sets both widths to the App defaults.
 */
using System;

namespace SyviZa.Singletons
{
  public sealed class MementoSplitterState
  {
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode builds the instance exactly once, thread-safely, on the
    /// first Get.
    /// </summary>
    private static readonly Lazy<MementoSplitterState> lazy = new Lazy<MementoSplitterState>(() => new MementoSplitterState());

    public static MementoSplitterState Get()
    {
      return lazy.Value;
    }

    private MementoSplitterState()
    {
      Reset();
    }

    public string SessionsWidth { get; set; }
    public string SettingsWidth { get; set; }

    /// <summary>
    /// Callers can use this to return both widths to their defaults.
    /// </summary>
    public void Reset()
    {
      SessionsWidth = App.DefaultSessionsWidth;
      SettingsWidth = App.DefaultSettingsWidth;
    }
  }
}
