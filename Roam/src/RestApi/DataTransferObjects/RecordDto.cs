using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// A record as the server holds it: values and security keyed by component field id, and the
    /// visibility of its pages.
    /// </summary>
    public class RecordDto
    {
        [JsonProperty("uniqueId")]
        public string UniqueId { get; set; }

        /// <summary>
        /// The shape of each value depends on the field type: a scalar for text and numbers, an
        /// object or an array for dates, lookups, files and subforms.
        /// </summary>
        [JsonProperty("values")]
        public Dictionary<string, JToken> Values { get; set; }

        [JsonProperty("security")]
        public Dictionary<string, RecordSecurityDto> Security { get; set; }

        [JsonProperty("pageVisibility")]
        public IEnumerable<PageVisibilityDto> PageVisibility { get; set; }
    }

    public class PageVisibilityDto
    {
        [JsonProperty("pageId")]
        public string PageId { get; set; }

        [JsonProperty("visible")]
        public bool Visible { get; set; }
    }
}
