using Xamarin.Forms;

namespace Roam.Styles
{
    /// <summary>
    /// Colours of the tab bar and of the content area below it.
    /// </summary>
    public static class NavigationBar
    {
        public static Color ContentBackgroundColor { get; set; } = Palette.Common.OffWhite;
        public static Color SelectedButtonColor { get; set; } = Palette.Common.Accent500;
    }
}
