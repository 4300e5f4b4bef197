using System.Threading.Tasks;

namespace Roam.RestApi
{
    public interface IRoamLoginApiService
    {
        /// <summary>
        /// authorisation is the whole Authorization header value, "Basic …" or "Bearer …".
        /// </summary>
        Task<LoginResponse> Login(string authorisation);
    }
}
