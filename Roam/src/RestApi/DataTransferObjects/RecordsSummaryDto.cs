using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// One page of records from a list: Total counts every match, Items holds this page. Each item
    /// has "id", "bms_LastModified" and a value per list attribute.
    /// </summary>
    public class RecordsSummaryDto
    {
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("items")]
        public IEnumerable<JObject> Items { get; set; }

        /// <summary>
        /// The items with each value as display text: an object gives its display value or label,
        /// an array its entries joined with commas.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Dictionary<string, string>> ItemsWithValues =>
            (Items ?? Enumerable.Empty<JObject>())
            .Select(item => item.Properties().ToDictionary(p => p.Name, p => DisplayText(p.Value)));

        private static string DisplayText(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Null:
                    return null;
                case JTokenType.Object:
                    return (string)(value["displayValue"] ?? value["label"]);
                case JTokenType.Array:
                    return string.Join(", ", value.Select(DisplayText));
                default:
                    return value.ToString();
            }
        }
    }
}
