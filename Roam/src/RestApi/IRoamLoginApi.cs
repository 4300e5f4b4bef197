/*
 * A Refit login endpoint: the caller passes the Authorization header value and receives a
 * LoginResponse.
 */
using System.Threading.Tasks;
using Refit;

namespace Roam.RestApi
{
    public interface IRoamLoginApi
    {
        [Get("/rest/roam/login")]
        Task<LoginResponse> Login([Header("Authorization")] string authorization);
    }
}
