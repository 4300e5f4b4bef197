using Roam.Font;
using Roam.Styles;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A running activity indicator with a message below it, centred on a white background that
    /// covers whatever it is laid over.
    /// </summary>
    public class ActivityViewControl : ContentView
    {
        public ActivityViewControl(string message)
        {
            BackgroundColor = Color.White;
            Content = new StackLayout
            {
                Spacing = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        Color = Palette.Common.Accent500
                    },
                    new Label
                    {
                        Text = message,
                        FontFamily = RobotoFont.Light,
                        FontSize = 16,
                        TextColor = Palette.Common.TextColor,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                }
            };
        }
    }
}
