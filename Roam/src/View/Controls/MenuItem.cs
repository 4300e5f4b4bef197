/*
 * Builds one menu row: an icon glyph and a title side by side, followed by a translucent one-unit
 * separator line. When a click handler is given, tapping anywhere on the row runs it through a
 * DebouncedCommand. Without a handler the row gets no tap recognizer. The icon and title share the
 * menu text color.
 */
namespace Roam.View.Controls
{
    using System;
    using System.Threading.Tasks;
    using Font;
    using Styles;
    using Utils;
    using Xamarin.Forms;

    public class MenuItem : ContentView
    {
        public MenuItem(string title, string icon, Func<Task> onClick)
        {
            // Read once and used for both the icon and the title.
            var color = Styles.Menu.TextColor;
            // A null onClick leaves the row without any gesture recognizer, so the row is shown
            // but does not react to taps.
            if (onClick != null)
            {
                this.GestureRecognizers.Add(
                    new TapGestureRecognizer
                        {
                            Command = new DebouncedCommand(
                                async tcs =>
                                    {
                                        // The completion source handed in by DebouncedCommand is
                                        // set to true only once onClick's task has completed.
                                        await onClick();
                                        tcs.SetResult(true);
                                    })
                        });
            }
            // The outer stack pads the row 20 units on the left and right. Its separator uses
            // Color.FromRgba(1, 1, 1, .3), which resolves to the double overload and gives white
            // at 30% opacity.
            this.Content = new StackLayout
                               {
                                   Padding = new Thickness(20, 0),
                                   Children =
                                       {
                                           new StackLayout
                                               {
                                                   // The inner horizontal stack adds 15 units above and
                                                   // below the icon and title.
                                                   Orientation = StackOrientation.Horizontal,
                                                   Padding = new Thickness(0, 15),
                                                   Children =
                                                       {
                                                           new IconLabel
                                                               {
                                                                   // The icon string is drawn in the IconLabel font,
                                                                   // and a 10-unit right margin separates it from the
                                                                   // title.
                                                                   Text = icon,
                                                                   TextColor = color,
                                                                   FontSize = 16,
                                                                   Margin = new Thickness(0, 0, 10, 0),
                                                                   VerticalOptions = LayoutOptions.Center
                                                               },
                                                           new Label
                                                               {
                                                                   Text = title,
                                                                   TextColor = color,
                                                                   FontSize = 16,
                                                                   VerticalOptions = LayoutOptions.Center
                                                               }
                                                       }
                                               },
                                           new BoxView
                                               {
                                                   HeightRequest = 1,
                                                   BackgroundColor =
                                                       Color.FromRgba(
                                                           1,
                                                           1,
                                                           1,
                                                           .3)
                                               }
                                       }
                               };
        }
    }
}
