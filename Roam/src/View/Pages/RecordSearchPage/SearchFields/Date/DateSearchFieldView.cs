/*
 * Shows a date search field through a DateRangeFieldContent bound by name to DateSearchFieldModel
 * properties. The two dates bind two-way, so dates picked in the control flow back into the model
 * and change its CriteriaList, while the labels and icon are left at the default binding mode.
 */
using Roam.View.Pages.Fields.DateRange;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Date
{
    public class DateSearchFieldView : ContentView
    {
        public DateSearchFieldView()
        {
            Content = new DateRangeFieldContent()
                .Bind(DateRangeFieldContent.FromDateValueProperty, nameof(DateSearchFieldModel.FromDateValue), BindingMode.TwoWay)
                .Bind(DateRangeFieldContent.ToDateValueProperty, nameof(DateSearchFieldModel.ToDateValue), BindingMode.TwoWay)
                .Bind(DateRangeFieldContent.FromDateLabelTextProperty, nameof(DateSearchFieldModel.FromDateLabelText))
                .Bind(DateRangeFieldContent.ToDateLabelTextProperty, nameof(DateSearchFieldModel.ToDateLabelText))
                .Bind(DateRangeFieldContent.IconProperty, nameof(DateSearchFieldModel.FieldIcon));
        }
    }
}
