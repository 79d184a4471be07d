/*
 * Scales a bound number by the converter parameter and back, reading both as doubles under the
 * invariant culture.
 */
namespace Ellemex.Framework.Picker.ViewModels
{
  using System;
  using System.Windows.Data;
  using System.Windows.Controls;
  using System.Globalization;

  /// <summary>
  /// Multiplies a number by the converter parameter, and divides it back.
  /// </summary>
  public class MultiplyConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        // A null value or parameter gives the integer 0 rather than a double; value 10 with
        // parameter "2" gives 20.0.
        if (null == value || null == parameter)
          return 0;
        return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
      }
      catch (InvalidCastException)
      {
        return 0;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        if (null == value || null == parameter)
          return 0;

        // Double division does not throw: a zero parameter yields infinity or NaN, and 20 with
        // parameter 2 gives back 10.
        return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) / System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
      }
      catch (InvalidCastException)
      {
        return 0;
      }
    }
  }
}
