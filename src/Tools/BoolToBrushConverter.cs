using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SyviZa.Tools
{
  /// <summary>
  /// Multi-binding converter that returns values[1] when values[0] is a bool set to true, and
  /// values[2] otherwise. A non-bool first value counts as false. Fewer than three values, or a
  /// non-brush entry, yields Transparent.
  /// </summary>
  public class BoolToBrushConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Expecting: [0]=bool (or object), [1]=Brush (true), [2]=Brush (false)
      if (values == null || values.Length < 3)
        return Brushes.Transparent;

      // Pull the bool out of values[0]
      bool flag = false;
      int offset = 0;
      if (values[0] is bool)
      {
        flag = (bool)values[0];
        offset = 1;
      }

      // values[1] is the “true” brush, values[2] is the “false” brush
      bool conditionMet = (offset == 1 && flag);
      var brushIfTrue = values[1] as Brush ?? Brushes.Transparent;
      var brushIfFalse = values[2] as Brush ?? Brushes.Transparent;

      return conditionMet ? brushIfTrue : brushIfFalse;
    }

    /// <summary>
    /// Used for one-way bindings only.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      // Back‐conversion is not required for pure data‐style triggers.
      throw new NotImplementedException();
    }
  }
}
