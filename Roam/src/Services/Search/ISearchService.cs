/*
 * Searches one list with the given criteria, paging by offset and page size.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Roam.RestApi.DataTransferObjects;

namespace Roam.Services.Search
{
    public interface ISearchService
    {
        Task<RecordsSummaryDto> Search(string listId, IEnumerable<SearchCriteria> criteria, int offset, int pageSize);
    }
}
