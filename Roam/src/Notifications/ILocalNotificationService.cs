/*
 * Shows a local notification with title, body, id and optional extra data.
 */
namespace Roam.Notifications
{
    public interface ILocalNotificationService
    {
        void Show(string title, string body, int id, ExtraNotificationData data = null);
    }
}
