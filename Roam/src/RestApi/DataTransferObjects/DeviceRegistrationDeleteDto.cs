/*
 * Carries the installation id sent to remove a device registration.
 */
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    public class DeviceRegistrationDeleteDto
    {
        [JsonProperty("installationId")]
        public string InstallationId { get; set; }
    }
}
