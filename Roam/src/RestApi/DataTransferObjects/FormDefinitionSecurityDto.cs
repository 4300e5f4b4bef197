/*
 * Maps per-form security flags from JSON: a create flag for the component as a whole, a create
 * flag per attribute key, and a view flag per page key, with the JSON "pages" entries landing in
 * SectionSecurity.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Roam.RestApi.DataTransferObjects
{
    public class FormDefinitionSecurityDto
    {
        [JsonProperty("component")]
        public CreateableSecurityInfoDto ComponentSecurity { get; set; }

        [JsonProperty("attributes")]
        public Dictionary<string, CreateableSecurityInfoDto> AttributeSecurity { get; set; }

        [JsonProperty("pages")]
        public Dictionary<string, SectionSecurityInfoDto> SectionSecurity { get; set; }
    }

    public class CreateableSecurityInfoDto
    {
        [JsonProperty("create")]
        public bool IsCreateable { get; set; }
    }

    public class SectionSecurityInfoDto
    {
        [JsonProperty("view")]
        public bool CanView { get; set; }
    }
}
