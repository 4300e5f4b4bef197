using System.Collections.Generic;
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// One task list: the records of a form that a list view selects for the user, with the
    /// attributes the list shows.
    /// </summary>
    public class MyTaskDto
    {
        [JsonProperty("formId")]
        public string FormId { get; set; }

        [JsonProperty("listViewName")]
        public string ListViewName { get; set; }

        [JsonProperty("listViewAttributes")]
        public IEnumerable<string> ListViewAttributes { get; set; }

        [JsonProperty("records")]
        public RecordsSummaryDto Records { get; set; }
    }
}
