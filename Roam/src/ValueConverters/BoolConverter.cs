using System;
using System.Globalization;

namespace Roam.ValueConverters
{
    /// <summary>
    /// Gives one of two values for a bool, e.g. two colours; a value that is not a bool counts as
    /// false.
    /// </summary>
    public class BoolConverter<T> : OneWayConverter
    {
        private readonly T _trueValue;
        private readonly T _falseValue;

        public BoolConverter(T trueValue, T falseValue)
        {
            _trueValue = trueValue;
            _falseValue = falseValue;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? _trueValue : _falseValue;
        }
    }
}
