using System;
using System.Globalization;

namespace Roam.ValueConverters
{
    /// <summary>
    /// Shows the replacement text in place of a null or empty value, so a label keeps its height.
    /// </summary>
    public class NullOrEmptyStringConverter : OneWayConverter
    {
        private readonly string _replacement;

        public NullOrEmptyStringConverter(string replacement)
        {
            _replacement = replacement;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            return string.IsNullOrEmpty(text) ? _replacement : text;
        }
    }
}
