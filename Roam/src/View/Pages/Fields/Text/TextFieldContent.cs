/*
 * Builds the editable view of a text field: a label and a placeholder editor, both bound by name
 * to this object, wrapped in a FieldContainer and passed to SetContent. The editor shows TextValue
 * and uses LabelText as its placeholder. It runs UnfocusedCommand when it loses focus, and
 * TappedCommand moves focus into it.
 */
using System;
using Roam.Effects;
using Roam.Font;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.Text
{
    public class TextFieldContent : BaseFieldContent
    {
        public static BindableProperty TextValueProperty = BindableProperty.Create("TextValue", typeof(string),
                                                                typeof(TextFieldContent), null, BindingMode.OneWay);



        public string TextValue
        {
            get { return (string)GetValue(TextValueProperty); }
            set
            {
                if (string.Equals(TextValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TextValueProperty, value);
                OnPropertyChanged();
            }
        }

        public TextFieldContent(bool isElementEditable, bool hasRequiredIndicator = true, bool isMultiline = false)
        {
            var floatingLabel = new Label
            {
                BindingContext = this,
                FontFamily = RobotoFont.Regular,
                FontSize = 14
            }.Bind<Label>(Label.TextProperty, "LabelText");

            var editor = new PlaceholderEditor
            {
                IsMultiline = isMultiline,
                PlaceholderColor = Color.Gray,
                BindingContext = this,
                FontSize = 17,
                FontFamily = RobotoFont.Light,
                Effects = { new EntryEffect() }
            }.Bind<PlaceholderEditor>(Editor.TextProperty, nameof(TextValue))
             .Bind<PlaceholderEditor>(PlaceholderEditor.PlaceholderProperty, "LabelText")
             .Apply(e =>
             {
                 // Losing focus is where UnfocusedCommand runs, if one is assigned; typing alone
                 // does not trigger it here.
                 e.Unfocused += (object sender, FocusEventArgs args) =>
                 {
                     UnfocusedCommand?.Execute();
                 };
             });

            // PlatformUtils.On picks one of two contents by platform: the bare editor, or the same
            // editor inside an EditorScrollView. In both cases TappedCommand focuses that one
            // editor instance.
            var fieldContent = PlatformUtils.On(() => editor, 
                                                () => new EditorScrollView(editor));

            TappedCommand = new MainThreadCommand(() =>
            {
                editor.Focus();
            });
            
            var fieldContainer = new FieldContainer(floatingLabel, fieldContent, isElementEditable, hasRequiredIndicator)
            {
                BindingContext = this
            };

            SetContent(fieldContainer);
        }
    }
}
