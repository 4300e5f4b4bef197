using System.Collections.Generic;
using Newtonsoft.Json;

namespace Roam.RestApi.DataTransferObjects
{
    /// <summary>
    /// One page of the user's notifications, with the counts over all of them.
    /// </summary>
    public class NotificationResultsDto
    {
        [JsonProperty("unreadCount")]
        public int UnreadCount { get; set; }

        [JsonProperty("totalNotifications")]
        public int TotalNotifications { get; set; }

        [JsonProperty("notifications")]
        public IEnumerable<NotificationDto> Notifications { get; set; }
    }
}
