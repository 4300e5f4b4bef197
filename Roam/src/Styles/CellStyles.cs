/*
 * The setters let these defaults be replaced. TitleTextColor and FieldValueTextColor copy the
 * Palette values once, when the class first initialises, and do not follow later Palette changes
 * unless they are set again.
 */
using Xamarin.Forms;

namespace Roam.Styles
{
    /// <summary>
    /// Colours and font sizes of the record tiles and list cells.
    /// </summary>
    public static class CellStyles
    {
        public static Color BackgroundColor { get; set; } = Color.White;
        public static Color BorderColor { get; set; } = Color.FromHex("#E1E5EA");
        public static Color FieldLabelTextColor { get; set; } = Color.FromHex("#5F6B7A");
        public static Color FieldValueTextColor { get; set; } = Palette.Common.TextColor;
        public static Color TitleTextColor { get; set; } = Palette.Common.Accent500;
        /// <summary>
        /// Font sizes are in Xamarin.Forms device-independent units.
        /// </summary>
        public static double FieldLabelFontSize { get; set; } = 12;
        public static double FieldValueFontSize { get; set; } = 14;
        public static double MessageFontSize { get; set; } = 16;
    }
}
