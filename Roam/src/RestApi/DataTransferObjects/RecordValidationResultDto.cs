using System.Collections.Generic;
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// The messages for one record, keyed by field id; an empty map means the record passed.
    /// </summary>
    public class RecordValidationResultDto
    {
        [JsonProperty("torbetecId")]
        public string TorbetecId { get; set; }

        [JsonProperty("fieldValidationResults")]
        public IDictionary<string, IEnumerable<string>> FieldValidationResults { get; set; } = new Dictionary<string, IEnumerable<string>>();
    }
}
