/*
 * Searches one component list. The parameters are a sequence of pairs rather than a dictionary, so
 * a key may repeat.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Roam.RestApi.DataTransferObjects;

namespace Roam.RestApi
{
    public interface IRoamSearchApiService
    {
        Task<RecordsSummaryDto> Search(string componentListId, IEnumerable<KeyValuePair<string, string>> queryParams);
    }
}
