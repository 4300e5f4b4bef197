/*
 * The OpenID Connect counterpart: login, the access token, the header value and logout are all
 * asynchronous.
 */
using System.Threading.Tasks;

namespace Roam.Services.Authentication
{
    public interface IOpenIdConnectService
    {
        Task<AuthenticationStatus> Login();
        Task<string> AccessToken();
        Task<string> GetAuthorisationHeader();
        Task Logout();
    }
}
