/*
 * Picks the view that renders each search field in the record search list. It maps the exact
 * runtime type of a field model to a data template for the matching view, and SearchPage sets it
 * as the item template of its field repeater.
 */
using System;
using System.Collections.Generic;
using Roam.View.Pages.RecordSearchPage.SearchFields.Date;
using Roam.View.Pages.RecordSearchPage.SearchFields.Lookup;
using Roam.View.Pages.RecordSearchPage.SearchFields.Number;
using Roam.View.Pages.RecordSearchPage.SearchFields.Text;
using Roam.View.Pages.RecordSearchPage.SearchFields.Time;
using Xamarin.Forms;

namespace Roam.View.Pages.RecordSearchPage
{
    public class SearchFieldDataTemplateSelector : DataTemplateSelector
    {
        private static readonly IDictionary<Type, DataTemplate> DataTemplates = new Dictionary<Type, DataTemplate>()
        {
            {typeof(TextSearchFieldModel), new DataTemplate(typeof(TextSearchFieldView))},
            {typeof(DateSearchFieldModel), new DataTemplate(typeof(DateSearchFieldView))},
            {typeof(LookupSearchFieldModel), new DataTemplate(typeof(LookupSearchFieldView))},
            {typeof(NumberSearchFieldModel), new DataTemplate(typeof(NumberSearchFieldView))},
            {typeof(TimeSearchFieldModel), new DataTemplate(typeof(TimeSearchFieldView))},
        };

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Lookup uses the exact type, so a subclass of a mapped model gets no entry here and
            // the method returns null, as does any unmapped type.
            return DataTemplates.TryGetValue(item.GetType(), out var dataTemplate)
                ? dataTemplate
                : null;
        }
    }
}
