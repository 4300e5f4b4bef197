/*
 * Wraps TimePicker so a bound nullable time and the picker's Time stay in step. Setting
 * NullableTime to a value moves the picker, and any change to Time, whether from a pick or from
 * code, is copied back by OnPropertyChanged. Null is stored but leaves Time where it was.
 */
using System;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A time picker whose value can be empty. NullableTime follows the picked time; setting it
    /// moves the picker, and null leaves the picker showing its placeholder.
    /// </summary>
    public class NullableTimePicker : TimePicker
    {
        public static readonly BindableProperty NullableTimeProperty =
            BindableProperty.Create(nameof(NullableTime), typeof(TimeSpan?), typeof(NullableTimePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Null never reaches Time, which cannot hold it; the picker keeps its previous
                    // time beneath the placeholder.
                    if (newValue is TimeSpan time)
                        ((NullableTimePicker)bindable).Time = time;
                });

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(NullableTimePicker));

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(NullableTimePicker), Color.Default);

        public TimeSpan? NullableTime
        {
            get => (TimeSpan?)GetValue(NullableTimeProperty);
            set => SetValue(NullableTimeProperty, value);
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

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // This sets NullableTime after every change of Time, including the one the
            // NullableTime callback has just made, when the value already equals the stored one.
            if (propertyName == TimeProperty.PropertyName)
                NullableTime = Time;
        }
    }
}
