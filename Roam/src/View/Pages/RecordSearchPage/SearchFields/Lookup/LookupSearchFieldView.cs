/*
 * Displays a lookup search field as a tappable FormFieldContent bound by name to
 * LookupSearchFieldModel. Tapping runs TappedCommand, which opens the selection page, and the
 * display value shows the selected labels, kept visible through forceShowDisplayValue.
 */
using Roam.Styles;
using Roam.Utils;
using Roam.View.Pages.Fields;
using System.Linq;
using Xamarin.Forms;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Lookup
{
    public class LookupSearchFieldView : ContentView
    {
        public LookupSearchFieldView()
        {
            Content = new FormFieldContent(forceShowDisplayValue: true)
                .Bind(FormFieldContent.TappedCommandProperty, nameof(LookupSearchFieldModel.TappedCommand))
                .Bind(FormFieldContent.DisplayValueProperty, nameof(LookupSearchFieldModel.DisplayValue))
                .Bind(FormFieldContent.LabelTextProperty, nameof(LookupSearchFieldModel.FieldName))
                .Bind(FormFieldContent.IconProperty, nameof(LookupSearchFieldModel.FieldIcon))
                .Bind(FormFieldContent.IconSizeProperty, nameof(LookupSearchFieldModel.FieldIconSize));
        }
    }
}
