using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A label that also carries the placeholder text to show while its own text is blank.
    /// </summary>
    public class PlaceholderLabel : Label
    {
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PlaceholderLabel));

        public PlaceholderLabel(LineBreakMode lineBreakMode)
        {
            LineBreakMode = lineBreakMode;
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }
    }
}
