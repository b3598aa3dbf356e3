using System.Windows;
using System.Windows.Media;

namespace SyviZa.Tools
{
  public static class VisualTreeUtilities
  {
    /// <summary>
    /// The first descendant of type T, depth first in child order, or null when there is none
    /// (for example before the template is applied).
    /// </summary>
    public static T GetVisualChild<T>(this DependencyObject parent) where T : DependencyObject
    {
      int count = VisualTreeHelper.GetChildrenCount(parent);
      for (int i = 0; i < count; i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(parent, i);
        T result = child as T ?? GetVisualChild<T>(child);
        if (result != null)
          return result;
      }
      return null;
    }
  }
}
