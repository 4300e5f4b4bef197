/*
 * Wraps a number field control whose value is two-way bound to the model's NumberValue, so typed
 * text passes through its parse check, and whose label shows FieldName.
 */
using Roam.Data.Model;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Number;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Number
{
    public class NumberSearchFieldView : ContentView
    {
        public NumberSearchFieldView()
        {
            Content = new NumberFieldContent(true, false)
            {
            }
            .Bind(NumberFieldContent.NumberValueProperty, nameof(NumberSearchFieldModel.NumberValue),
                BindingMode.TwoWay)
            .Bind(BaseFieldContent.LabelTextProperty, nameof(NumberSearchFieldModel.FieldName));
        }
    }
}
