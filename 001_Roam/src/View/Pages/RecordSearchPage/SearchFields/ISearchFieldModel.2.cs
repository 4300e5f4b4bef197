using System.Collections.Generic;

namespace Roam.View.Pages.RecordSearchPage.SearchFields
{
    public interface ISearchFieldModel
    {
        string ComponentFieldId { get; }
        string FieldName { get; }
        /// <summary>
        /// One field can hold several criteria.
        /// </summary>
        IList<BaseSearchCriteriaModel> CriteriaList { get; }
    }
}
