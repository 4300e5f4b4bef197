/*
 * Builds the caption and a numeric entry, both reading from this content, and hands them to a
 * FieldContainer. The entry writes typed text back to NumberValue and runs UnfocusedCommand when
 * it loses focus. TappedCommand is set here to focus the entry.
 */
using Roam.Effects;
using Roam.Font;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.Number
{
    /// <summary>
    /// Number input: a numeric-keyboard entry bound two-way to NumberValue, with the label text
    /// as its placeholder.
    /// </summary>
    public class NumberFieldContent : BaseFieldContent
    {
        /// <summary>
        /// Binds two-way by default, so a binding to the field model carries typed text to the
        /// model and carries the model's value back into the entry.
        /// </summary>
        public static BindableProperty NumberValueProperty = BindableProperty.Create(nameof(NumberValue), typeof(string),
            typeof(NumberFieldContent), null, BindingMode.TwoWay);

        public string NumberValue
        {
            get { return (string)GetValue(NumberValueProperty); }
            set { SetValue(NumberValueProperty, value); }
        }

        public NumberFieldContent(bool isElementEditable, bool hasRequiredIndicator = true)
        {
            var label = new Label
            {
                BindingContext = this,
                FontFamily = RobotoFont.Regular,
                FontSize = 14
            }.Bind(Label.TextProperty, nameof(LabelText));

            // The placeholder shows the caption text, and Unfocused runs UnfocusedCommand only
            // when one is set.
            var entry = new Entry
            {
                BindingContext = this,
                Keyboard = Keyboard.Numeric,
                PlaceholderColor = Color.Gray,
                FontSize = 17,
                FontFamily = RobotoFont.Light,
                Effects = { new EntryEffect() }
            }.Bind(Entry.TextProperty, nameof(NumberValue), BindingMode.TwoWay)
             .Bind(Entry.PlaceholderProperty, nameof(LabelText))
             .Apply(e => e.Unfocused += (sender, args) => UnfocusedCommand?.Execute(null));

            TappedCommand = new MainThreadCommand(() => entry.Focus());

            SetContent(new FieldContainer(label, entry, isElementEditable, hasRequiredIndicator) { BindingContext = this });
        }
    }
}
