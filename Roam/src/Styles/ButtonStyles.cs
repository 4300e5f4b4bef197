using Xamarin.Forms;

namespace Roam.Styles
{
    /// <summary>
    /// Button styles. Each read builds a new style from the current palette, so custom colours
    /// set after start-up are used.
    /// </summary>
    public static class ButtonStyles
    {
        public static Style DefaultEnabledStyle => GetStyle(Palette.Common.Accent500, Color.White);

        public static Style DefaultDisabledStyle => GetStyle(Color.LightGray, Color.Gray);

        private static Style GetStyle(Color backgroundColor, Color textColor)
        {
            return new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = backgroundColor },
                    new Setter { Property = Button.TextColorProperty, Value = textColor },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 5 }
                }
            };
        }
    }
}
