/*
 * Returns three counts asynchronously: my tasks, location-aware records and unread notifications.
 */
using System.Threading.Tasks;

namespace Roam.Services
{
    public interface ILinkCountService
    {
        Task<int> GetMyTasksCount();
        Task<int> GetLocationAwareCount();
        Task<int> GetUnreadNotificationCount();
    }
}
