/*
 * Carries the push token, installation id and platform string that Json.NET maps for a device
 * registration.
 */
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    public class DeviceRegistrationDto
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("installationId")]
        public string InstallationId { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }
    }
}
