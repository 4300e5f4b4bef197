/*
 * Forwards login requests, with the caller's authorisation value, to an IRoamLoginApi client
 * obtained from the provider on each call; unlike RoamApiService it adds no auth header lookup,
 * resilience policy or logging.
 */
using System.Threading.Tasks;
using Roam.Security;
using Roam.RestApi.DataTransferObjects;
using Roam.Services;
using Polly;
using Polly.Registry;
using Roam.Features;
using Roam.Data.Model;
using Roam.Data;
using Roam.Utils;
using Serilog;

namespace Roam.RestApi
{
    public class RoamLoginApiService : IRoamLoginApiService, IRoamLoginApi
    {
        private readonly IRestApiProvider _restApiProvider;

        public RoamLoginApiService(IRestApiProvider restApiProvider)
        {
            _restApiProvider = restApiProvider;
        }

        private IRoamLoginApi RoamApi => _restApiProvider.For<IRoamLoginApi>(100d);


        public Task<LoginResponse> Login(string authorisation)
        {
            return RoamApi.Login(authorisation);
        }
    }
}
