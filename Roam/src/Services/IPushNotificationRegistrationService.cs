/*
 * Registers and deregisters the device for push notifications and reacts to a new token, all
 * asynchronously.
 */
using System.Threading.Tasks;

namespace Roam.Services
{
    public interface IPushNotificationRegistrationService
    {
        Task OnTokenUpdated(string newToken);
        Task RegisterDevice();
        Task SyncTokenToServerIfRequired();
        Task DeregisterDevice();
    }
}
