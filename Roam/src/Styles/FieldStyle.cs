/*
 * DropDownIconColor and ValueTextColor copy Palette values once, when the class first initialises.
 * A later Palette change leaves them unchanged unless they are set again here.
 */
using Xamarin.Forms;

namespace Roam.Styles
{
    /// <summary>
    /// Colours and font sizes of the form's input fields.
    /// </summary>
    public static class FieldStyle
    {
        public static Color BackgroundColor { get; set; } = Color.White;
        public static Color BorderColor { get; set; } = Color.FromHex("#D0D5DD");
        public static Color DropDownIconColor { get; set; } = Palette.Common.Accent500;
        public static Color LabelTextColor { get; set; } = Color.FromHex("#5F6B7A");
        public static Color PlaceholderTextColor { get; set; } = Color.FromHex("#9AA3AE");
        public static Color ValueTextColor { get; set; } = Palette.Common.TextColor;
        /// <summary>
        /// Labels default two units smaller than values, 14 against 16.
        /// </summary>
        public static double FieldLabelFontSize { get; set; } = 14;
        public static double FieldValueFontSize { get; set; } = 16;
    }
}
