/*
 * Builds a Polly registry with two async policies under fixed string names. "None" passes calls
 * through untouched. "Standard" retries failed calls on a short back-off and logs each retry. An
 * exception is retried unless it is a Refit ApiException whose HTTP status is outside a small set
 * of transient codes.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Polly;
using Polly.Registry;
using Refit;
using Serilog;

namespace Roam.RestApi
{
    public static class ResiliencePolicy
    {
        public static readonly string None = "None";
        public static readonly string Standard = "Standard";
    }

    public static class ResiliencePolicyRegistry
    {
        public static PolicyRegistry GetRegistry()
        {
            // Entries are keyed by the ResiliencePolicy strings, so lookups must use those exact
            // names.
            return new PolicyRegistry
            {
                { ResiliencePolicy.None, Policy.NoOpAsync() },
                { ResiliencePolicy.Standard, StandardPolicy() }
            };
        }

        /// <summary>
        /// Retries up to three times, waiting 1, 2 and then 3 seconds. A call therefore runs at
        /// most four times, with 6 seconds of waiting in all.
        /// </summary>
        private static AsyncPolicy StandardPolicy()
        {
            return Policy
                .Handle<Exception>(CanRetryException)
                .WaitAndRetryAsync(new[] { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3) },
                    (exception, timeSpan, context) =>
                        Log.Information("Retrying after {waitMs} ms wait", timeSpan.TotalMilliseconds));
        }

        private static readonly HttpStatusCode[] HttpStatusCodesWorthRetrying = {
            HttpStatusCode.RequestTimeout, // 408
            HttpStatusCode.InternalServerError, // 500
            HttpStatusCode.BadGateway, // 502
            HttpStatusCode.ServiceUnavailable, // 503
            HttpStatusCode.GatewayTimeout // 504
        };

        /// <summary>
        /// Any non-ApiException, such as a network failure, is retried. An ApiException is retried
        /// only for a listed status: a 503 is retried, while a 404 or 401 fails at once.
        /// </summary>
        private static bool CanRetryException(Exception ex)
        {
            return !(ex is ApiException apiEx) || HttpStatusCodesWorthRetrying.Contains(apiEx.StatusCode);
        }
    }
}
