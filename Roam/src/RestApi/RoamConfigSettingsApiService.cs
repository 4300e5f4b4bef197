/*
 * Exposes the Roam configuration endpoints (mobile configuration, device translations and custom
 * logo) by forwarding each call straight to an IRoamConfigSettingsApi client from the provider,
 * with no auth header, resilience policy or logging added.
 */
using Roam.RestApi.DataTransferObjects;
using System.Threading.Tasks;
using Polly;
using Polly.Registry;
using System.Collections.Generic;

namespace Roam.RestApi
{
    public class RoamConfigSettingsApiService : IRoamConfigSettingsApiService, IRoamConfigSettingsApi
    {
        private readonly IRestApiProvider _restApiProvider;
        /// <summary>
        /// A client is requested from the provider on every access.
        /// </summary>
        private IRoamConfigSettingsApi RoamApi => _restApiProvider.For<IRoamConfigSettingsApi>(100d);

        public RoamConfigSettingsApiService(IRestApiProvider restApiProvider)
        {
            _restApiProvider = restApiProvider;
        }

        public Task<MobileConfigResponse> MobileConfig()
        {
            return RoamApi.MobileConfig();
        }

        public Task<Dictionary<string, string>> DeviceTranslations(string language, string[] keys)
        {
            return RoamApi.DeviceTranslations(language, keys);
        }

        public Task<string> GetCustomLogo()
        {
            return RoamApi.GetCustomLogo();
        }
    }
}
