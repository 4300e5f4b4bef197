/*
 * Turns search criteria into key-value pairs for the search API. Each criterion becomes its field
 * paired with 'operator=value', or with the bare value when there is no operator. Offset and limit
 * pairs follow, and the pairs are sent with the list id to the API service, whose summary is
 * returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;

namespace Roam.Services.Search
{
    public class SearchService : ISearchService
    {
        private readonly IRoamSearchApiService _roamSearchApiService;

        public SearchService(IRoamSearchApiService roamSearchApiService)
        {
            _roamSearchApiService = roamSearchApiService;
        }

        public async Task<RecordsSummaryDto> Search(string listId, IEnumerable<SearchCriteria> criteria, int offset, int pageSize)
        {
            var body = criteria.Select(s => new KeyValuePair<string,string>(s.Field, ToQueryStringValue(s)))
                .Append(new KeyValuePair<string,string>("offset", offset.ToString()))
                .Append(new KeyValuePair<string,string>("limit", pageSize.ToString())).ToArray();
            return await _roamSearchApiService.Search(listId, body);
        }

        /// <summary>
        /// For example, operator 'in' with value '(a,b)' gives 'in=(a,b)', while a null operator
        /// sends the value unchanged.
        /// </summary>
        private static string ToQueryStringValue(SearchCriteria searchCriteria)
        {
            return searchCriteria.QueryOperator != null
                ? $"{searchCriteria.QueryOperator}={searchCriteria.Value}"
                : searchCriteria.Value;
        }
    }
}
