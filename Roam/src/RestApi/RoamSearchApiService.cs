/*
 * Fetches search results for a component list from the server's REST API. Search reads an
 * authorization header from the authentication service and the server URL from the repository. It
 * then issues a GET to rest/roam/list/{componentListId} plus a query string built from the given
 * pairs, asking for JSON. A non-success status raises SearchApiException carrying the status code;
 * otherwise the body is deserialized into RecordsSummaryDto. The elapsed time is logged at debug
 * level whether the call returns or throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Roam.Data;
using Roam.RestApi.DataTransferObjects;
using Roam.Services.Authentication;
using Roam.Services.Search;
using Roam.Utils;
using Serilog;

namespace Roam.RestApi
{
    public class RoamSearchApiService : IRoamSearchApiService
    {
        #region Private Fields

        private readonly IRepository _repository;
        private readonly IAuthenticationService _authenticationService;

        private const string SearchMethodName = "Search";
        private const string AuthorizationHeaderName = "Authorization";
        private const string AcceptHeaderName = "Accept";
        private const string AcceptHeaderJsonValue = "application/json";

        #endregion

        public RoamSearchApiService(IRepository repository, IAuthenticationService authenticationService)
        {
            _repository = repository;
            _authenticationService = authenticationService;
        }

        #region Public Methods

        /// <summary>
        /// The header is awaited before the request is built, so an authentication failure surfaces
        /// before any HTTP call is made.
        /// </summary>
        public async Task<RecordsSummaryDto> Search(string componentListId, IEnumerable<KeyValuePair<string, string>> queryParams)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                Log.Debug("Starting Roam API call {methodName}}.", SearchMethodName);

                string authHeader = await _authenticationService.GetAuthenticationHeader();

                Uri baseUri = RestApiUtils.BuildUriAsBaseUri(_repository.GetServerRestUrl());

                // The path has no leading slash, so it is resolved relative to BaseAddress rather
                // than replacing the base path from the host root.
                string requestUri = $"rest/roam/list/{componentListId}" + RestApiUtils.BuildQueryString(queryParams);

                using (HttpClient httpClient = new HttpClient { BaseAddress = baseUri })
                {
                    httpClient.DefaultRequestHeaders.Add(AcceptHeaderName, AcceptHeaderJsonValue);
                    httpClient.DefaultRequestHeaders.Add(AuthorizationHeaderName, authHeader);

                    HttpResponseMessage response = await httpClient.GetAsync(requestUri);

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new SearchApiException(response.StatusCode);
                    }

                    string content = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<RecordsSummaryDto>(content);
                }
            }
            finally
            {
                // This runs in finally, so the duration is logged for failed status codes and
                // thrown exceptions as well as successful calls.
                stopwatch.Stop();
                Log.Debug("Roam API call {methodName} took {elapsedMs} milliseconds.", SearchMethodName, stopwatch.ElapsedMilliseconds);
            }
        }

        #endregion
    }
}
