/*
 * Takes an AuthenticationStatus and asynchronously returns a bool for it.
 */
using System.Threading.Tasks;

namespace Roam.Services.Authentication
{
    public interface IAuthenticationResultHandler
    {
        Task<bool> Handle(AuthenticationStatus authenticationStatus);
    }
}
