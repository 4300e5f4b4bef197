/*
 * Wraps DatePicker so a bound nullable date and the picker's own Date stay in step in both
 * directions. Setting NullableDate to a date moves the picker, and picking a date writes it back
 * through DateSelected. A null value is stored but leaves Date unchanged.
 */
using System;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A date picker whose value can be empty. NullableDate follows the picked date; setting it
    /// moves the picker, and null leaves the picker showing its placeholder.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Only a real date reaches Date; null stays in NullableDate alone, so the
                    // picker keeps its last date underneath.
                    if (newValue is DateTime date)
                        ((NullableDatePicker)bindable).Date = date;
                });

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(NullableDatePicker));

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(NullableDatePicker), Color.Default);

        public NullableDatePicker()
        {
            // The default binding mode is two-way, so a pick flows out to the bound model through
            // this assignment.
            DateSelected += (sender, args) => NullableDate = args.NewDate;
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }
    }
}
