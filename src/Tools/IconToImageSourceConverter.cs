using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SyviZa.Tools
{
  /// <summary>
  /// Turns a System.Drawing.Icon into an ImageSource, the same way BrowseFolderDlg turns shell
  /// icons into images. A null or non-icon value yields null, so the Image shows nothing.
  /// </summary>
  public class IconToImageSourceConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var icon = value as System.Drawing.Icon;
      if (icon == null)
        return null;

      return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
