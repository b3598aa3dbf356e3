using System;
using System.Runtime.InteropServices;

namespace SyviZa.Tools
{
  /// <summary>
  /// Shell file operations (SHFileOperation).
  /// </summary>
  public static class FileOperationAPIWrapper
  {
    private const uint FO_DELETE = 0x0003;
    private const ushort FOF_SILENT = 0x0004;
    private const ushort FOF_NOCONFIRMATION = 0x0010;
    private const ushort FOF_ALLOWUNDO = 0x0040;
    private const ushort FOF_NOERRORUI = 0x0400;

    // The fields after fFlags are left zero, so the layout suits both 32- and 64-bit processes.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEOPSTRUCT
    {
      public IntPtr hwnd;
      public uint wFunc;
      public string pFrom;
      public string pTo;
      public ushort fFlags;
      public bool fAnyOperationsAborted;
      public IntPtr hNameMappings;
      public string lpszProgressTitle;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHFileOperation(ref SHFILEOPSTRUCT fileOp);

    /// <summary>
    /// Sends the file or folder to the recycle bin without confirmation, progress or error
    /// dialogs. Returns false when the shell reports a failure.
    /// </summary>
    public static bool MoveToRecycleBin(string path)
    {
      var fileOp = new SHFILEOPSTRUCT
      {
        wFunc = FO_DELETE,
        pFrom = path + '\0' + '\0',  // the list of paths ends with two nulls
        fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI
      };
      return SHFileOperation(ref fileOp) == 0;
    }
  }
}
