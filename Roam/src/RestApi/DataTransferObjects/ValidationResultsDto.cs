using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// The server's check of an upload: one result per record sent, the root and its subform
    /// records.
    /// </summary>
    public class ValidationResultsDto
    {
        [JsonProperty("records")]
        public IEnumerable<RecordValidationResultDto> Records { get; set; }

        public IEnumerable<RecordValidationResultDto> GetRecordValidationResults()
        {
            return Records ?? Enumerable.Empty<RecordValidationResultDto>();
        }
    }
}
