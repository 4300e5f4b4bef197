/*
 * Shapes the JSON payload of one component's data for a list view, which FromJson deserializes
 * with Json.NET into this class and its Row entries keyed by string. Computed properties split the
 * comma-separated attribute and reference strings when read. The normalized and
 * displayable-attribute views build on those splits. None of these results is cached, so each read
 * re-splits the current strings.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    public class ComponentDataDto
    {
        [JsonProperty("attributesOrder")]
        public string AttributesOrder { get; set; }
        
        [JsonProperty("references")]
        public string References { get; set; }

        [JsonProperty("manyToManyReference")]
        public string ManyToManyReference { get; set; }

        [JsonProperty("componentId")]
        public string ComponentId { get; set; }

        [JsonProperty("componentName")]
        public string ComponentName { get; set; }

        [JsonProperty("rows")]
        public Dictionary<string, Row> Rows { get; set; }

        [JsonProperty("parentChild")]
        public Dictionary<string, string> ParentChild { get; set; }

        [JsonProperty("isDelta")]
        public bool IsDelta { get; set; }

        [JsonProperty("isManyToMany")]
        public bool IsManyToMany { get; set; }

        [JsonProperty("deletedObjects")]
        public IEnumerable<string> Deleted { get; set; }

        [JsonProperty("hashedFilters")]
        public Dictionary<string, string> HashedFilters { get; set; }

        /// <summary>
        /// Json.NET ignores this property, so it is never filled from the payload and must be
        /// assigned by code after deserialization.
        /// </summary>
        [JsonIgnore]
        public string ListViewBpdId { get; set; }

        /// <summary>
        /// A null string yields an empty array, and parts are not trimmed, so "A, B" gives "A" and
        /// " B".
        /// </summary>
        public string[] AttributesOrderAsArray => AttributesOrder?.Split(',') ?? new string[0];

        public string[] ReferencesAsArray => References?.Split(',') ?? new string[0];

        public string[] ManyToManyReferencesAsArray => ManyToManyReference?.Split(',') ?? new string[0];

        /// <summary>
        /// Rewrites a leading "R-" to "F", so "R-12" becomes "F12"; other entries pass through
        /// unchanged.
        /// </summary>
        public string[] NormalizedReferences => ReferencesAsArray
                   .Select(reference => reference.StartsWith("R-") ? "F" + reference.Substring(2) : reference).ToArray();

        /// <summary>
        /// Applies the same rewrite to the "R+" prefix, so "R+7" becomes "F7".
        /// </summary>
        public string[] NormalizedManyToManyReferences => ManyToManyReferencesAsArray
                   .Select(manyToManyReference => manyToManyReference.StartsWith("R+") ? "F" + manyToManyReference.Substring(2) : manyToManyReference).ToArray();

        /// <summary>
        /// Drops attributes listed in the raw, un-normalized references: order "A,B,C" with
        /// references "B" gives ["A","C"].
        /// </summary>
        public string[] OrderedDisplayableAttributes => AttributesOrderAsArray
                   .Where(a => !ReferencesAsArray.Contains(a)).ToArray();
        
        public static ComponentDataDto FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ComponentDataDto>(json);
        }
    }

    public class Row
    {
        [JsonProperty("attributes")]
        public Dictionary<string, string> Attributes { get; set; }

        [JsonProperty("displayValues")]
        public Dictionary<string, string> DisplayValues { get; set; }

        [JsonProperty("matchedFilters")]
        public IEnumerable<string> MatchedFilters { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("bms_ID")]
        public string BmsId { get; set; }

        [JsonProperty("parentChild")]
        public Dictionary<string, string> ParentChild { get; set; }
    }
}
