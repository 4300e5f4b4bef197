using System.Collections.Generic;

namespace Roam.View.Pages.RecordSearchPage.SearchFields
{
    public partial interface ISearchFieldModel
    {
        string ComponentFieldId { get; }
        /// <summary>
        /// One field can hold several criteria.
        /// </summary>
        IList<BaseSearchCriteriaModel> CriteriaList { get; }
    }
}
