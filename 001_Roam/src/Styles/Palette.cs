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
            public static Color Accent100 { get; set; } = Color.FromHex("#E8F1FF");
            public static Color Accent200 { get; set; } = Color.FromHex("#D5E6FF");
            public static Color Accent300 { get; set; } = Color.FromHex("#B2D2FF");
            public static Color Accent400 { get; set; } = Color.FromHex("#73AEFF");
            public static Color Accent500 { get; set; } = Color.FromHex("#016BFF");
            public static Color OffWhite { get; set; } = Color.FromHex("#F7F8FA");
            public static Color TitleColor { get; set; } = Color.FromHex("#1C2533");
            public static Color TextColor { get; set; } = Color.FromHex("#3C4655");
            public static Color WarningColor { get; set; } = Color.FromHex("#F5A623");
            public static Color DarkRed { get; set; } = Color.FromHex("#C62828");
        }
    }
}
