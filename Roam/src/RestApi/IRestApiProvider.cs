namespace Roam.RestApi
{
    public interface IRestApiProvider
    {
        /// <summary>
        /// timeout is in seconds and defaults to 100, matching Refit's default.
        /// </summary>
        TApi For<TApi>(double timeout = 100.00); // Default timeout for Refit calls is 100s
        void ClearCookies();
        /// <summary>
        /// Creates a new HttpClient, for example after a server or login change.
        /// </summary>
        void ResetHttpClient();
    }
}
