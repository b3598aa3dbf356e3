using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyviZa.Tools
{
  /// <summary>
  /// Keyboard focus for the jump keys (F6 and the like), which move the focus from code.
  /// </summary>
  public static class JumpFocusHelper
  {
    /// <summary>
    /// WPF draws the focus rectangle only when the keyboard moved the focus, so a focus set from
    /// code after a mouse click or a menu command shows none. This shows it on the element if it
    /// has the keyboard focus, through WPF's own KeyboardNavigation, whose
    /// methods for it are internal.
    /// </summary>
    public static void SetShowFocusRect(FrameworkElement element, bool show)
    {
      if (!element.IsKeyboardFocused)
        return;

      const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
      if (show)
      {
        typeof(KeyboardNavigation).GetMethod("ShowFocusVisual", flags, null, Type.EmptyTypes, null)?.Invoke(null, null);
      }
    }

    /// <summary>
    /// The arrow keys move the focus among the panel's buttons and wrap around at the ends,
    /// instead of leaving the panel. Calling it again for the same panel changes nothing.
    /// </summary>
    public static void TrackButtonPanelNavigation(UIElement panel)
    {
      KeyboardNavigation.SetDirectionalNavigation(panel, KeyboardNavigationMode.Cycle);
    }

    /// <summary>
    /// The focus rectangle follows the item that the navigation keys move to, also when the list
    /// got the focus from code. Calling it again for the same list changes nothing.
    /// </summary>
    public static void TrackListBoxNavigation(ListBox listBox)
    {
      listBox.PreviewKeyUp -= _ListBox_PreviewKeyUp;
      listBox.PreviewKeyUp += _ListBox_PreviewKeyUp;
    }

    private static void _ListBox_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Up:
        case Key.Down:
        case Key.PageUp:
        case Key.PageDown:
        case Key.Home:
        case Key.End:
          if (Keyboard.FocusedElement is ListBoxItem item)
            SetShowFocusRect(item, true);
          break;
      }
    }
  }
}
