using System;
using System.Globalization;
using Xamarin.Forms;

namespace Roam.ValueConverters
{
    /// <summary>
    /// Base of the converters used only in one-way bindings, which never convert back.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
