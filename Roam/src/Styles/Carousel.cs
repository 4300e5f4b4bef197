using Xamarin.Forms;

namespace Roam.Styles
{
    /// <summary>
    /// Colours of the New task carousel: its background, its tiles and the page indicator.
    /// </summary>
    public static class Carousel
    {
        public static Color BackgroundColor { get; set; } = Palette.Common.OffWhite;
        public static Color BorderColor { get; set; } = Color.FromHex("#E1E5EA");
        public static Color TileBackgroundColor { get; set; } = Color.White;
        public static Color SelectedItemColour { get; set; } = Palette.Common.Accent500;
        public static Color UnselectedItemColour { get; set; } = Color.FromHex("#C5CBD3");
    }
}
