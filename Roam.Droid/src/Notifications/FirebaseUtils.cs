using System.Threading.Tasks;
using Autofac;
using Firebase.Messaging;
using Roam.Services;

namespace Roam.Droid.Notifications
{
    public static class FirebaseUtils
    {
        /// <summary>
        /// Hands this installation's push token to the registration service, which sends it to the
        /// server when it is new or not yet synced.
        /// </summary>
        public static async Task NotifyOfCurrentFirebaseToken()
        {
            var token = await FirebaseMessaging.Instance.GetToken();

            await App.IocContainer.Resolve<IPushNotificationRegistrationService>().OnTokenUpdated(token);
        }
    }
}
