/*
 * Draws the ValidationState as a small circle whose colour and glyph follow the state. UpdateState
 * runs once in the constructor and again on each change of the bindable property.
 */
using Roam.Font;
using Roam.Styles;
using Roam.View.Pages;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A round badge for a ValidationState: a warning glyph when invalid, a tick when valid and a
    /// plain grey dot before validation has run.
    /// </summary>
    public class ValidationIndicator : Frame
    {
        public static readonly BindableProperty ValidationStateProperty =
            BindableProperty.Create(nameof(ValidationState), typeof(ValidationState), typeof(ValidationIndicator), ValidationState.None,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidationIndicator)bindable).UpdateState());

        /// <summary>
        /// The glyph label inside the frame; only its text changes after construction.
        /// </summary>
        private readonly IconLabel _icon;

        public ValidationIndicator()
        {
            HeightRequest = 20;
            WidthRequest = 20;
            // A radius of half the 20-unit size turns the frame into a circle.
            CornerRadius = 10;
            Padding = 0;
            HasShadow = false;
            // Taps pass through the badge to the view underneath.
            InputTransparent = true;
            _icon = new IconLabel
            {
                FontSize = 12,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Content = _icon;
            // The property callback does not fire for the default None, so the grey look is set
            // here.
            UpdateState();
        }

        public ValidationState ValidationState
        {
            get => (ValidationState)GetValue(ValidationStateProperty);
            set => SetValue(ValidationStateProperty, value);
        }

        private void UpdateState()
        {
            switch (ValidationState)
            {
                case ValidationState.Invalid:
                    BackgroundColor = Palette.Common.WarningColor;
                    _icon.Text = Icons.Alert;
                    break;
                case ValidationState.Valid:
                    BackgroundColor = Palette.Common.Accent500;
                    _icon.Text = Icons.Checkmark;
                    break;
                // Covers None and any other state: grey, with no glyph.
                default:
                    BackgroundColor = Color.LightGray;
                    _icon.Text = null;
                    break;
            }
        }
    }
}
