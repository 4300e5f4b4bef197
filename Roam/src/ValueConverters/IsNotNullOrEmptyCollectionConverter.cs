using System;
using System.Globalization;

namespace Roam.ValueConverters
{
    /// <summary>
    /// True when the collection has at least one item.
    /// </summary>
    public class IsNotNullOrEmptyCollectionConverter : IsNullOrEmptyCollectionConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)base.Convert(value, targetType, parameter, culture);
        }
    }
}
