/*
 * The basic-authentication counterpart: authenticates with a username and password, exposes the
 * header value, and logs out synchronously.
 */
using System.Threading.Tasks;

namespace Roam.Services.Authentication
{
    public interface IBasicAuthenticationService
    {
        string GetAuthorisationHeader();
        Task<AuthenticationStatus> Authenticate(string username, string password);
        void Logout();
    }
}
