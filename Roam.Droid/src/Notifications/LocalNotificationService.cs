/*
 * Builds the app's launch intent, adds the notification data as extras when there is any, wraps
 * the intent in a pending intent, and posts the notification under the given id.
 */
using Android.App;
using Android.Content;
using Roam.Notifications;

namespace Roam.Droid.Notifications
{
    /// <summary>
    /// Shows a notification that opens the app's launcher activity, with its data as intent
    /// extras, when tapped.
    /// </summary>
    public class LocalNotificationService : ILocalNotificationService
    {
        public void Show(string title, string body, int id, ExtraNotificationData data = null)
        {
            var context = Application.Context;
            var intent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);

            if (data != null)
            {
                intent.PutExtra(PushNotificationKeys.RecordId, data.RecordId)
                    .PutExtra(PushNotificationKeys.FormId, data.FormId)
                    .PutExtra(PushNotificationKeys.NotificationId, data.NotificationId)
                    .PutExtra(PushNotificationKeys.IsOfflineValidationError, data.IsOfflineValidationError);
            }

            // The id is both the pending intent's request code and the notification id. A second
            // call with the same id therefore replaces the shown notification and, through
            // UpdateCurrent, the extras its tap delivers. Different ids keep separate pending
            // intents, so one notification's data never overwrites another's.
            var notification = new Notification.Builder(context)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(Android.Resource.Drawable.IcDialogInfo)
                .SetAutoCancel(true)
                .SetContentIntent(PendingIntent.GetActivity(context, id, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable))
                .Build();

            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.Notify(id, notification);
        }
    }
}
