/*
 * Wraps a time field control whose time is two-way bound to the model's TimeValue; unlike the
 * number and text views it binds the icon and icon size as well as the label, using FieldIcon,
 * FieldIconSize and FieldName.
 */
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Time;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Time
{
    public class TimeSearchFieldView : ContentView
    {
        public TimeSearchFieldView()
        {
            Content = new TimeFieldContent(true, false)
            {
            }
            .Bind(TimeFieldContent.TimeValueProperty, nameof(TimeSearchFieldModel.TimeValue), BindingMode.TwoWay)
            .Bind(BaseFieldContent.LabelTextProperty, nameof(TimeSearchFieldModel.FieldName))
            .Bind(BaseFieldContent.IconProperty, nameof(TimeSearchFieldModel.FieldIcon))
            .Bind(BaseFieldContent.IconSizeProperty, nameof(TimeSearchFieldModel.FieldIconSize));
        }
    }
}
