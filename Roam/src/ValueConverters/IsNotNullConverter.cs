using System;
using System.Globalization;

namespace Roam.ValueConverters
{
    /// <summary>
    /// True when the value is not null.
    /// </summary>
    public class IsNotNullConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }
}
