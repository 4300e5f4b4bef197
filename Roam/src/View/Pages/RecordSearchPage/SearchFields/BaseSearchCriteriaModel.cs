/*
 * Immutable pair of a query value and an optional operator, which the number, text and time field
 * models return in their CriteriaList.
 */
using Roam.Services.Search;

namespace Roam.View.Pages.RecordSearchPage.SearchFields
{
    public class BaseSearchCriteriaModel
    {
        public string QueryValue { get; }

        public string QueryOperator { get; }

        public BaseSearchCriteriaModel(string queryValue, string queryOperator = null)
        {
            QueryValue = queryValue;
            QueryOperator = queryOperator;
        }
    }
}
