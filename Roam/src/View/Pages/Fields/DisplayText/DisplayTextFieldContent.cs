/*
 * Shows read-only text taken from LabelText, either as a larger unframed header or as a smaller
 * body paragraph inside a rounded, accent-colored frame.
 */
using Xamarin.Forms;
using Roam.Utils;
using Roam.Font;
using Roam.Styles;

namespace Roam.View.Pages.Fields.DisplayText
{
    public class DisplayTextFieldContent : BaseFieldContent
    {
        public DisplayTextFieldContent(bool isHeader)
        {
            var label = new Label()
            {
                Margin = isHeader ? new Thickness(20, 30, 20, 20) : new Thickness(0),
                BindingContext = this,
                FontFamily = RobotoFont.Light,
                FontSize = isHeader ? 20 : 17
            }.Bind(Label.TextProperty, nameof(LabelText));

            // Headers stay unframed; body text is wrapped so it stands apart from the editable
            // fields around it.
            Content = isHeader ? label : AddBorder(label);
        }

        private static Xamarin.Forms.View AddBorder(Xamarin.Forms.View view)
        {
            // Left margin of 20 with none on the right indents the frame from the left side only.
            return new Frame()
            {
                Margin = new Thickness(20, 10, 0, 10),
                BorderColor = Palette.Common.Accent200,
                BackgroundColor = Palette.Common.Accent100,
                Padding = 15,
                CornerRadius = 5,
                Content = view,
                HasShadow = false,
            };
        }
    }
}
