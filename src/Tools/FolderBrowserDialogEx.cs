/*
 * Adds ShowDialog overloads to FolderBrowserDialog that, when scrollIntoView is true, inject a
 * synthetic Right-arrow key press through keybd_event just before the modal dialog opens. The
 * overload without an owner forwards with a null owner.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SyviZa.Tools
{
  internal static class FolderBrowserDialogEx
  {
    [DllImport("user32.dll", SetLastError = true)]
    static extern void keybd_event(
      byte bVk, byte bScan, UInt32 dwFlags,
      UIntPtr dwExtraInfo);

    /// <summary>
    /// Each call sends a single event, key-down or key-up, and both are flagged as extended;
    /// ShowDialog sends only the down event.
    /// </summary>
    public static void PressKey(System.Windows.Forms.Keys key, bool up)
    {
      const int KEYEVENTF_EXTENDEDKEY = 0x1;
      const int KEYEVENTF_KEYUP = 0x2;

      if (up)
        keybd_event((byte)key, 0x45,
            KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, (UIntPtr)0);
      else
        keybd_event((byte)key, 0x45,
            KEYEVENTF_EXTENDEDKEY, (UIntPtr)0);
    }


    public static DialogResult ShowDialog(
      this FolderBrowserDialog dialog,
      bool scrollIntoView)
    {
      return ShowDialog(dialog, null, scrollIntoView);
    }


    public static DialogResult ShowDialog(
      this FolderBrowserDialog dialog,
      IWin32Window owner,
      bool scrollIntoView)
    {
      if (scrollIntoView)
        PressKey(Keys.Right, false);

      return dialog.ShowDialog(owner);
    }
  }
}
