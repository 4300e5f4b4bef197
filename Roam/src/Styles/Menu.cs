using Xamarin.Forms;

namespace Roam.Styles
{
    /// <summary>
    /// Colours of the side menu.
    /// </summary>
    public static class Menu
    {
        public static Color BackgroundColor { get; set; } = Color.White;
        public static Color TextColor { get; set; } = Palette.Common.TitleColor;
    }
}
