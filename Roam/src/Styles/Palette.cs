using Roam.Services;
using Xamarin.Forms;

namespace Roam.Styles
{
    /// <summary>
    /// The app's colours. The accents start as the defaults in StyleService, which replaces them
    /// with the server's custom colours before the pages are built.
    /// </summary>
    public static class Palette
    {
        public static class Common
        {
            public static Color Accent100 { get; set; } = Color.FromHex(StyleService.DefaultAccent100ColorCode);
            public static Color Accent200 { get; set; } = Color.FromHex(StyleService.DefaultAccent200ColorCode);
            public static Color Accent300 { get; set; } = Color.FromHex(StyleService.DefaultAccent300ColorCode);
            public static Color Accent400 { get; set; } = Color.FromHex(StyleService.DefaultAccent400ColorCode);
            public static Color Accent500 { get; set; } = Color.FromHex(StyleService.DefaultAccent500ColorCode);
            public static Color OffWhite { get; set; } = Color.FromHex("#F7F8FA");
            public static Color TitleColor { get; set; } = Color.FromHex("#1C2533");
            public static Color TextColor { get; set; } = Color.FromHex("#3C4655");
            public static Color WarningColor { get; set; } = Color.FromHex("#F5A623");
            public static Color DarkRed { get; set; } = Color.FromHex("#C62828");
        }
    }
}
