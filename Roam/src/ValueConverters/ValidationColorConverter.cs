using System;
using System.Globalization;
using Roam.Styles;
using Xamarin.Forms;

namespace Roam.ValueConverters
{
    /// <summary>
    /// Turns an invalid flag into a colour: red while true, otherwise the valid colour, which is
    /// transparent unless given.
    /// </summary>
    public class ValidationColorConverter : OneWayConverter
    {
        private readonly Color _validColour;

        public ValidationColorConverter() : this(Color.Transparent)
        {
        }

        public ValidationColorConverter(Color validColour)
        {
            _validColour = validColour;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool invalid && invalid ? Palette.Common.DarkRed : _validColour;
        }
    }
}
