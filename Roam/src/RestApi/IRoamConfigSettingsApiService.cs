using System.Collections.Generic;
using System.Threading.Tasks;

namespace Roam.RestApi
{
    public interface IRoamConfigSettingsApiService
    {
        Task<MobileConfigResponse> MobileConfig();

        /// <summary>
        /// The server's text for each key in the given language.
        /// </summary>
        Task<Dictionary<string, string>> DeviceTranslations(string language, string[] keys);

        /// <summary>
        /// A base64 image, or an empty string when the server has no custom logo.
        /// </summary>
        Task<string> GetCustomLogo();
    }
}
