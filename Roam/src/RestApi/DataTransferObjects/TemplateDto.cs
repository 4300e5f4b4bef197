using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// One questionnaire or walkthrough template, keyed by its id in the server's reply. Template
    /// holds the template's own JSON, whose "keyword" is read on load.
    /// </summary>
    public class TemplateDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("templateHash")]
        public string TemplateHash { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Files added or changed; walkthrough templates only.
        /// </summary>
        [JsonProperty("fileUpdates")]
        public IEnumerable<FileUpdateDto> FileUpdates { get; set; }

        /// <summary>
        /// Ids of every file the template keeps; null means it keeps none.
        /// </summary>
        [JsonProperty("fileUids")]
        public IEnumerable<string> FileUids { get; set; }
    }
}
