using System.Collections.Generic;

namespace Roam.View.Pages.RecordSearchPage.SearchFields
{
    public partial interface ISearchFieldModel
    {
        string ComponentFieldId { get; }
        string FieldName { get; }
        /// <summary>
        /// One field can hold several criteria. A field may return null or a criterion with a null
        /// value when nothing is entered.
        /// </summary>
        IList<BaseSearchCriteriaModel> CriteriaList { get; }
    }
}
