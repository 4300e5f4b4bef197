/*
 * Focus events and the two-way IsShowing property drive each other: Focused sets IsShowing true,
 * Unfocused sets it false, and a change of IsShowing calls Focus or Unfocus only when the focus
 * state differs. Placeholder, PlaceholderColor and ShowClearButton are only stored here.
 */
using System;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A picker with a placeholder and an optional clear button. IsShowing follows the picker
    /// opening and closing, and setting it opens or closes the picker.
    /// </summary>
    public class CustomPicker : Picker
    {
        /// <summary>
        /// TwoWay, so a bound view model learns when the user opens or closes the picker.
        /// </summary>
        public static readonly BindableProperty IsShowingProperty =
            BindableProperty.Create(nameof(IsShowing), typeof(bool), typeof(CustomPicker), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomPicker)bindable).OnIsShowingChanged((bool)newValue));

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CustomPicker));

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(CustomPicker), Color.Default);

        /// <summary>
        /// Raised by the UWP picker when it is clicked.
        /// </summary>
        public event EventHandler OnClick;

        public CustomPicker()
        {
            Focused += (sender, args) => IsShowing = true;
            Unfocused += (sender, args) => IsShowing = false;
        }

        public bool IsShowing
        {
            get => (bool)GetValue(IsShowingProperty);
            set => SetValue(IsShowingProperty, value);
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

        public bool ShowClearButton { get; set; }

        private void OnIsShowingChanged(bool isShowing)
        {
            // The IsFocused checks end the round trip. Focus raises Focused, which sets IsShowing
            // to the true it already holds, so the property does not change and this method is not
            // entered again.
            if (isShowing && !IsFocused)
            {
                Focus();
            }
            else if (!isShowing && IsFocused)
            {
                Unfocus();
            }
        }
    }
}
