/*
 * Refit endpoints for the mobile configuration, translated device strings and a custom logo. None
 * of these methods takes an Authorization header.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;

namespace Roam.RestApi
{
    public interface IRoamConfigSettingsApi
    {
        [Get("/rest/roam/mobileconfig")]
        Task<MobileConfigResponse> MobileConfig();

        [Get("/rest/roam/device/i18n/translations")]
        Task<Dictionary<string, string>> DeviceTranslations(string language, [Query(CollectionFormat.Multi)] string[] key);
        
        [Get("/rest/roam/mobileconfig/customlogo")]
        Task<string> GetCustomLogo();
    }
}
