/*
 * Builds a round 56-unit button with a small round "!" badge that shows when ShowWarning is true.
 * Both sit in the same grid cell, and the badge is input transparent, so taps reach the button
 * beneath it. Callers use the Button property to set the button's command or icon text.
 */
namespace Roam.View.Controls
{
    using Font;
    using Styles;
    using Utils;
    using Xamarin.Forms;

    public class FloatingActionButton : Grid
    {
        /// <summary>
        /// Defaults to false, so the badge starts hidden.
        /// </summary>
        public static BindableProperty ShowWarningProperty = BindableProperty.Create(
            nameof(ShowWarning),
            typeof(bool),
            typeof(FloatingActionButton),
            false);

        /// <summary>
        /// Backing field for Button, assigned once in InitializeLayout.
        /// </summary>
        private Button _button;

        public FloatingActionButton()
        {
            this.InitializeLayout();
        }

        public bool ShowWarning
        {
            get { return (bool)this.GetValue(ShowWarningProperty); }
            set
            {
                if (this.ShowWarning == value)
                {
                    return;
                }

                this.SetValue(ShowWarningProperty, value);
                this.OnPropertyChanged();
            }
        }

        public Button Button
        {
            get { return this._button; }
            // The private setter keeps callers from swapping the button instance. A notification
            // fires only when a different instance is assigned.
            private set
            {
                if (Equals(this._button, value))
                {
                    return;
                }

                this._button = value;
                this.OnPropertyChanged();
            }
        }

        private void InitializeLayout()
        {
            // Margins of 20 on the right and bottom keep the button off its container's right and
            // bottom edges.
            this.Margin = new Thickness(0, 0, 20, 20);
            // CornerRadius 28 is half of the 56 width and height, so the button renders as a
            // circle.
            this.Button = new IconButton
                              {
                                  TextColor = Color.White,
                                  FontSize = 22,
                                  CornerRadius = 28,
                                  HeightRequest = 56,
                                  WidthRequest = 56,
                                  VerticalOptions = LayoutOptions.Start,
                                  HorizontalOptions = LayoutOptions.Start
                              };
            // CornerRadius 9 is half of the 18-unit label the frame wraps, which gives a circle.
            // Padding 0 keeps the frame at the label's size. BindingContext = this lets the
            // IsVisible binding read ShowWarning.
            var frame = new Frame
                            {
                                BindingContext = this,
                                InputTransparent = true,
                                Padding = 0,
                                HasShadow = false,
                                CornerRadius = 9,
                                VerticalOptions = LayoutOptions.Start,
                                HorizontalOptions = LayoutOptions.End,
                                BackgroundColor = Palette.Common.WarningColor,
                                IsClippedToBounds = true,
                                Content = new Label
                                              {
                                                  FontSize = 12,
                                                  FontFamily = RobotoFont.Bold,
                                                  Text = "!",
                                                  TextColor = Color.White,
                                                  HeightRequest = 18,
                                                  WidthRequest = 18,
                                                  VerticalOptions = LayoutOptions.Center,
                                                  HorizontalOptions = LayoutOptions.Center,
                                                  HorizontalTextAlignment = TextAlignment.Center,
                                                  VerticalTextAlignment = TextAlignment.Center
                                              }
                            }
                            .Bind(VisualElement.IsVisibleProperty, nameof(this.ShowWarning));

            // The button is added first so that the badge, added second, draws above it.
            this.Children.Add(this.Button);
            this.Children.Add(frame);
        }
    }
}
