/*
 * Builds the caption, a value label and a grey placeholder label, and hands the caption and a
 * stack of the two text views to a FieldContainer that frames them. Each view takes this content
 * as its binding context and reads LabelText and DisplayValue from it, so setting those two
 * properties updates the whole row.
 */
using Roam.Font;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields
{
    /// <summary>
    /// A field row that shows the field's display value and opens the field's own page when
    /// tapped. Without forceShowDisplayValue an empty value shows the label text in grey instead.
    /// </summary>
    public class FormFieldContent : BaseFieldContent
    {
        public static BindableProperty DisplayValueProperty = BindableProperty.Create(nameof(DisplayValue), typeof(string),
            typeof(FormFieldContent), null, BindingMode.OneWay);

        public string DisplayValue
        {
            get { return (string)GetValue(DisplayValueProperty); }
            set { SetValue(DisplayValueProperty, value); }
        }

        public FormFieldContent(bool forceShowDisplayValue = false, bool isElementEditable = true, bool hasRequiredIndicator = true)
        {
            var label = new Label
            {
                BindingContext = this,
                FontFamily = RobotoFont.Regular,
                FontSize = 14
            }.Bind(Label.TextProperty, nameof(LabelText));

            // The value label also takes LabelText as its own placeholder. With
            // forceShowDisplayValue true, that is what an empty value shows, because the separate
            // grey label then stays hidden.
            var value = new PlaceholderLabel(LineBreakMode.WordWrap)
            {
                BindingContext = this,
                FontFamily = RobotoFont.Light,
                FontSize = 17
            }.Bind(Label.TextProperty, nameof(DisplayValue))
             .Bind(PlaceholderLabel.PlaceholderProperty, nameof(LabelText));

            var placeholder = new Label
            {
                BindingContext = this,
                FontFamily = RobotoFont.Light,
                FontSize = 17,
                TextColor = Color.Gray,
                IsVisible = false
            }.Bind(Label.TextProperty, nameof(LabelText));

            // Without forcing, the visibility of both labels is bound to DisplayValue through
            // opposite converters, so they take turns showing and never show together.
            if (!forceShowDisplayValue)
            {
                value.Bind(IsVisibleProperty, nameof(DisplayValue), converter: new IsNotNullConverter());
                placeholder.Bind(IsVisibleProperty, nameof(DisplayValue), converter: new IsNullConverter());
            }

            var content = new StackLayout { Spacing = 0, Children = { value, placeholder } };
            SetContent(new FieldContainer(label, content, isElementEditable, hasRequiredIndicator) { BindingContext = this });
        }
    }
}
