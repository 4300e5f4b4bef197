using System;
using System.Globalization;

namespace Roam.ValueConverters
{
    /// <summary>
    /// True when the value is null.
    /// </summary>
    public class IsNullConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }
    }
}
