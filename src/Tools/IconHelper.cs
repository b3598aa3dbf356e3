using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SyviZa.Tools
{
  /// <summary>
  /// Title bar changes for dialogs, made through Win32 on the window's handle. The callers run
  /// them in OnSourceInitialized, once the handle exists.
  /// </summary>
  public static class IconHelper
  {
    private const int GWL_STYLE = -16;
    private const int GWL_EXSTYLE = -20;
    private const int WS_MAXIMIZEBOX = 0x10000;
    private const int WS_MINIMIZEBOX = 0x20000;
    private const int WS_EX_DLGMODALFRAME = 0x0001;
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOZORDER = 0x0004;
    private const uint SWP_FRAMECHANGED = 0x0020;
    private const uint WM_SETICON = 0x0080;
    private const uint SC_CLOSE = 0xF060;
    private const uint MF_BYCOMMAND = 0x0000;
    private const uint MF_GRAYED = 0x0001;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hwnd, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern IntPtr GetSystemMenu(IntPtr hwnd, bool revert);

    [DllImport("user32.dll")]
    private static extern bool EnableMenuItem(IntPtr hMenu, uint idEnableItem, uint enable);

    /// <summary>
    /// A dialog frame has no icon; the small and big icons are cleared as well, and the frame is
    /// redrawn.
    /// </summary>
    public static void RemoveIcon(Window window)
    {
      IntPtr hwnd = new WindowInteropHelper(window).Handle;
      SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME);
      SendMessage(hwnd, WM_SETICON, new IntPtr(0), IntPtr.Zero);
      SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
      SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
    }

    public static void RemoveMinMaxIcons(Window window)
    {
      _RemoveStyle(window, WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
    }

    public static void RemoveMinIcon(Window window)
    {
      _RemoveStyle(window, WS_MINIMIZEBOX);
    }

    public static void RemoveMaxIcon(Window window)
    {
      _RemoveStyle(window, WS_MAXIMIZEBOX);
    }

    /// <summary>
    /// Grays the Close item of the system menu, which also disables the title bar's close button
    /// and Alt+F4.
    /// </summary>
    public static void DisableCloseButton(Window window)
    {
      IntPtr hwnd = new WindowInteropHelper(window).Handle;
      EnableMenuItem(GetSystemMenu(hwnd, false), SC_CLOSE, MF_BYCOMMAND | MF_GRAYED);
    }

    private static void _RemoveStyle(Window window, int style)
    {
      IntPtr hwnd = new WindowInteropHelper(window).Handle;
      SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~style);
    }
  }
}
