using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// A system notification, optionally about a record of a form. FormName is filled in on the
    /// device; the list follows IsRead through PropertyChanged.
    /// </summary>
    public class NotificationDto : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("notificationId")]
        public string NotificationId { get; set; }

        [JsonProperty("formId")]
        public string FormId { get; set; }

        [JsonProperty("recordId")]
        public string RecordId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("isRead")]
        public bool IsRead { get; set; }

        [JsonIgnore]
        public string FormName { get; set; }
    }
}
