/*
 * Wraps a text field control whose text is two-way bound to the model's TextValue, so its newline
 * handling applies to edits, and whose label shows FieldName.
 */
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Text;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Text
{
    public class TextSearchFieldView : ContentView
    {
        public TextSearchFieldView()
        {
            Content = new TextFieldContent(true, false, false)
            {
            }
            .Bind(TextFieldContent.TextValueProperty, nameof(TextSearchFieldModel.TextValue), BindingMode.TwoWay)
            .Bind(BaseFieldContent.LabelTextProperty, nameof(TextSearchFieldModel.FieldName));
        }
    }
}
