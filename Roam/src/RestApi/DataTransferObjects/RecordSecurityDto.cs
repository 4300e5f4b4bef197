using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// Rights on one field of a record. A field the server leaves out gets a new instance, so both
    /// rights default to true.
    /// </summary>
    public class RecordSecurityDto
    {
        [JsonProperty("isReadable")]
        public bool IsReadable { get; set; } = true;

        [JsonProperty("isWritable")]
        public bool IsWritable { get; set; } = true;
    }
}
