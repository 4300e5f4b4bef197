using System;
using System.Globalization;

namespace Roam.ValueConverters
{
    /// <summary>
    /// True becomes false and false becomes true; a value that is not a bool counts as false.
    /// </summary>
    public class InverseBoolConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
