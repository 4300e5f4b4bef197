/*
 * Maps a form field's type code to the search field model that edits it, and declares what the
 * search page reads from such a model. ForField casts the field's integer Type to
 * RoamFormFieldType and picks one concrete model per case. The model then supplies its own view
 * type, icon, value description and clear command through this interface.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Roam.Data.Model;
using Roam.View.Pages.RecordSearchPage.SearchFields.Date;
using Roam.View.Pages.RecordSearchPage.SearchFields.Lookup;
using Roam.View.Pages.RecordSearchPage.SearchFields.Number;
using Roam.View.Pages.RecordSearchPage.SearchFields.Text;
using Roam.View.Pages.RecordSearchPage.SearchFields.Time;

namespace Roam.View.Pages.RecordSearchPage.SearchFields
{
    public static class SearchFieldModel
    {
        public static ISearchFieldModel ForField(AlvovexFormField formField)
        {
            // The two lookup kinds share one model, and four numeric kinds, latitude and longitude
            // included, share the number model.
            switch ((RoamFormFieldType) formField.Type)
            {
                case RoamFormFieldType.Date:
                    return new DateSearchFieldModel(formField);
                case RoamFormFieldType.Lookup:
                case RoamFormFieldType.MultiLookup:
                    return new LookupSearchFieldModel(formField);
                case RoamFormFieldType.Integer:
                case RoamFormFieldType.Decimal:
                case RoamFormFieldType.LocationLatitude:
                case RoamFormFieldType.LocationLongitude:
                    return new NumberSearchFieldModel(formField);
                case RoamFormFieldType.Time:
                    return new TimeSearchFieldModel(formField);
                // Any type without its own case, including an integer outside the enum, falls back
                // to free-text search.
                default:
                    return new TextSearchFieldModel(formField);
            }
        }
    }

    public partial interface ISearchFieldModel
    {
        ICommand ClearValueCommand { get; }
        string SelectedValueDescription { get; }
        /// <summary>
        /// Names the view class to build for this model, such as NumberSearchFieldView for the
        /// number model.
        /// </summary>
        Type ViewType { get; }
        string FieldIcon { get; }
        double FieldIconSize { get; }
        bool ValueIsSet { get; }
    }
}
