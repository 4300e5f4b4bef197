/*
 * Covers both sign-in routes, OpenID Connect and basic authentication, plus server compatibility
 * checks, logout and producing the Authorization header value.
 */
using System.Threading.Tasks;

namespace Roam.Services.Authentication
{
    public interface IAuthenticationService
    {
        LoginType GetLoginType();
        Task<ServerCompatibility> IsConfiguredForOpenIdConnect(string serverUrl, MobileConfig config);
        ServerCompatibility IsServerValidForUWP(MobileConfig config);
        Task<AuthenticationStatus> LoginWithOpenIdConnect();
        Task<AuthenticationStatus> LoginWithBasicAuthentication(string username, string password);
        Task Logout();
        Task<string> GetAuthenticationHeader();
    }

    public enum ServerCompatibility
    {
        Incompatible = 0,
        CompatibleNotConfigured = 1,
        CompatibleAndConfigured = 2,
        Undetermined = 3
    }

    public enum LoginType
    {
        NotLoggedIn = 0,
        /// <summary>
        /// Anonymous is an alias with the same value 0 as NotLoggedIn, so the two compare equal and
        /// cannot both appear as case labels in one switch.
        /// </summary>
        Anonymous = NotLoggedIn,
        LoggedInViaBasicAuth = 1,
        LoggedInViaOidc = 2
    }
}
