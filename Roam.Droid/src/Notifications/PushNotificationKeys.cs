namespace Roam.Droid.Notifications
{
    /// <summary>
    /// The extras a notification's intent carries into MainActivity.
    /// </summary>
    public static class PushNotificationKeys
    {
        public const string RecordId = "RecordId";
        public const string FormId = "FormId";
        public const string NotificationId = "NotificationId";
        public const string IsOfflineValidationError = "IsOfflineValidationError";
    }
}
