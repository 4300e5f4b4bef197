/*
 * Maps an exception to an AuthenticationStatus, or, through an asynchronous variant, to a bool
 * result.
 */
using System;
using System.Threading.Tasks;

namespace Roam.Services.Authentication
{
    public interface IAuthenticationResponseService
    {
        AuthenticationStatus ProcessAuthenticationError(Exception ex);
        Task<bool> ProcessAndHandleAuthenticationError(Exception ex);
    }
}
