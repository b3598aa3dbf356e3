namespace SyviZa.Tools
{
  /// <summary>
  /// Sets the clipboard text, retrying while the clipboard is in use.
  /// Returns the error message when the SetText method fails multiple times.
  /// </summary>
  internal class ClipboardHandler
  {
    /// <summary>
    /// Makes up to 10 attempts 100 ms apart. Returns null on success, or the last exception message
    /// after all attempts fail.
    /// </summary>
    public static string SetText(string text)
    {
      int triesCount = 10;
      string errMsg = null;

      for (int i = 0; i < triesCount; i ++)
      {
        try
        {
          System.Windows.Clipboard.SetDataObject(text);
          return errMsg;
        }
        catch (System.Exception ex)
        {
          if (i == triesCount - 1)
            errMsg = ex.Message;
        }

        // Also runs after the final failed attempt.
        System.Threading.Thread.Sleep(100);
      }

      return errMsg;
    }
  }
}
