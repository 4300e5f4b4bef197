using Roam.Utils;

namespace Roam.Notifications
{
    /// <summary>
    /// The data a tapped notification carries into the app.
    /// </summary>
    public class ExtraNotificationData
    {
        public string RecordId { get; set; }
        public string FormId { get; set; }
        public string NotificationId { get; set; }
        public bool IsOfflineValidationError { get; set; }

        /// <summary>
        /// A notification from the server names a notification, a form or a record; the app's own
        /// validation notification names none of them.
        /// </summary>
        public bool IsPushNotification => NotificationId.HasValue() || FormId.HasValue() || RecordId.HasValue();
    }
}
