using System;
using System.Collections;
using System.Globalization;

namespace Roam.ValueConverters
{
    /// <summary>
    /// True when the collection is null or has no items.
    /// </summary>
    public class IsNullOrEmptyCollectionConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is IEnumerable items) || !items.GetEnumerator().MoveNext();
        }
    }
}
