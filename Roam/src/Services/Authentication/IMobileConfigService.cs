/*
 * Gets the MobileConfig for the current server or a named one, and resets the cached
 * configuration.
 */
using System.Threading.Tasks;

namespace Roam.Services.Authentication
{
    public interface IMobileConfigService
    {
        Task<MobileConfig> GetConfiguration();
        Task<MobileConfig> GetConfiguration(string serverUrl);

        void ResetConfigurationCache();
    }
}
