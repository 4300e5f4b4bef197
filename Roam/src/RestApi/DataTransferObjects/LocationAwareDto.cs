using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// A task list of records near the user, with the attributes that hold each record's position.
    /// </summary>
    public class LocationAwareDto : MyTaskDto
    {
        [JsonProperty("latitudeAttribute")]
        public string LatitudeAttribute { get; set; }

        [JsonProperty("longitudeAttribute")]
        public string LongitudeAttribute { get; set; }
    }
}
