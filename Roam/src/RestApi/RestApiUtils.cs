using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Serilog;

namespace Roam.RestApi
{
    public static class RestApiUtils
    {
        /// <summary>
        /// Servers before version 10 served the app under this path.
        /// </summary>
        private const string OldEndPoint = "/ws/mobile";

        /// <summary>
        /// Ends the address with "/" so that relative request paths are added to it rather than
        /// replacing its last segment.
        /// </summary>
        public static Uri BuildUriAsBaseUri(string url)
        {
            return new Uri(url.EndsWith("/") ? url : url + "/");
        }

        /// <summary>
        /// "?key=value&amp;…" with both parts escaped, or an empty string when there are no
        /// parameters.
        /// </summary>
        public static string BuildQueryString(IEnumerable<KeyValuePair<string, string>> queryParams)
        {
            var pairs = (queryParams ?? Enumerable.Empty<KeyValuePair<string, string>>())
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty))
                .ToArray();

            return pairs.Any() ? "?" + string.Join("&", pairs) : string.Empty;
        }

        /// <summary>
        /// True when the server answers on the pre-version-10 path within the timeout; any failure
        /// counts as not found.
        /// </summary>
        public static async Task<bool> IsOldEndPointFound(string serverUrl, TimeSpan timeout)
        {
            try
            {
                using (var httpClient = new HttpClient { Timeout = timeout })
                using (var response = await httpClient.GetAsync(serverUrl.TrimEnd('/') + OldEndPoint))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception e)
            {
                Log.Debug(e, e.Message);
                return false;
            }
        }
    }
}
