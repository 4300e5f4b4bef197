using Roam.Services;
using Xamarin.Forms;

namespace Roam.Styles
{
    /// <summary>
    /// The two ends of the page header's gradient.
    /// </summary>
    public static class PageHeader
    {
        public static Color GradientStartColor { get; set; } = Color.FromHex(StyleService.DefaultAccent800ColorCode);
        public static Color GradientEndColor { get; set; } = Palette.Common.Accent500;
    }
}
