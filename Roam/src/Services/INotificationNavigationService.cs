/*
 * Acts on a tapped notification's extra data, or navigates from a NotificationDto to its record or
 * to its details.
 */
using System.Threading.Tasks;
using Roam.Notifications;
using Roam.RestApi.DataTransferObjects;

namespace Roam.Services
{
    public interface INotificationNavigationService
    {
        Task HandleNotificationTap(ExtraNotificationData notificationData);
        Task NavigateToRecord(NotificationDto notification);
        Task NavigateToDetails(NotificationDto notification);
    }
}
