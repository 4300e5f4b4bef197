/*
 * Exception for a failed search API call, carrying the HTTP status code returned.
 */
using System;
using System.Net;

namespace Roam.Services.Search
{
    public class SearchApiException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }
        public SearchApiException(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }
    }
}
