using Roam.Font;
using Roam.Styles;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A small round delete badge for the top-right corner of an item. The tap is added by the
    /// caller.
    /// </summary>
    public class DeleteControl : Frame
    {
        public DeleteControl()
        {
            HeightRequest = 24;
            WidthRequest = 24;
            CornerRadius = 12;
            Padding = 0;
            HasShadow = false;
            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.Start;
            BackgroundColor = Palette.Common.DarkRed;
            Content = new IconLabel
            {
                Text = Icons.Close,
                FontSize = 12,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }
    }
}
