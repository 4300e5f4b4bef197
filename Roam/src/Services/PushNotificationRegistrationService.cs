/*
 * Registers this installation's push notification token with the server and tracks in the
 * repository whether the stored token is synced. OnTokenUpdated stores a new token, and
 * SyncTokenToServerIfRequired retries an unsynced one. Both go through RegisterDevice, which
 * clears the sync flag first and sets it only after the API call succeeds. Registration is skipped
 * when the user is not logged in, when the device is offline, or when the device registration
 * feature or server-side system notifications are off; in those cases the flag stays false.
 * DeregisterDevice removes the registration by installation id and ignores failures.
 */
using System;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Features;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using Roam.Services.Authentication;
using Serilog;
using Xamarin.Forms;

namespace Roam.Services
{
    public class PushNotificationRegistrationService : IPushNotificationRegistrationService
    {
        private readonly IRepository _repository;
        private readonly IRoamApiService _roamApiService;
        private readonly IMobileConfigService _mobileConfigService;

        public PushNotificationRegistrationService(IRepository repository, 
            IRoamApiService roamApiService,
            IMobileConfigService mobileConfigService)
        {
            _repository = repository;
            _roamApiService = roamApiService;
            _mobileConfigService = mobileConfigService;
        }
        
        public async Task OnTokenUpdated(string newToken)
        {
            var synced = _repository.GetPnsTokenSyncStatus();
            var oldToken = _repository.GetPushNotificationServiceToken();

            // Skips only when the token is both unchanged and already synced. An unchanged but
            // unsynced token is registered again.
            if (synced && oldToken == newToken)
            {
                Log.Debug("Skipped token update, token has not changed.");
                return;
            }
                
            Log.Debug("Updated Token: " + newToken);
            _repository.UpdatePushNotificationServiceToken(newToken);
            
            //Single point of truth
            await RegisterDevice();
        }

        public async Task SyncTokenToServerIfRequired()
        {
            if (_repository.GetLoginType() == LoginType.NotLoggedIn)
                return;

            if (_repository.GetPnsTokenSyncStatus())
                return;

            await RegisterDevice();
        }

        public async Task RegisterDevice()
        {
            // Cleared before any check, so every early return below leaves the token marked
            // unsynced for SyncTokenToServerIfRequired to retry.
            _repository.UpdatePnsTokenSyncStatus(false);
            
            if (_repository.GetLoginType() == LoginType.NotLoggedIn || !await App.ConnectivityOn())
            {
                Log.Debug("Skipped device registration - not logged in, or not online");
                return;
            }

            var serverUrl = _repository.GetServerRestUrl();
            // The configuration for the current server decides whether system notifications are
            // enabled.
            var config = await _mobileConfigService.GetConfiguration(serverUrl);
            
            if (!Feature.IsEnabled<Features.DeviceRegistrationFeature>() || !config.SystemNotificationsEnabled)
            {
                Log.Debug("Device registration feature not enabled");
                return;
            }

            try
            {
                string token = _repository.GetPushNotificationServiceToken();
                string installationId = App.InstallationId;
                // Throws for any platform other than iOS, Android and UWP. That exception lands in
                // the catch below and leaves the token unsynced.
                string pnsType = GetPushNotificationServiceType();
                await CallApiToRegisterDevice(token, installationId, pnsType);    
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers are not told that registration
                // failed; only the sync flag records it.
                Log.Error(ex, ex.Message);
                return;
            }
            
            _repository.UpdatePnsTokenSyncStatus(true);
        }
        
        public async Task DeregisterDevice()
        {
            await CallApiToDeregisterDevice(App.InstallationId);
        }

        private static string GetPushNotificationServiceType()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return "apns";
                case Device.Android:
                    return "gcm";
                case Device.UWP :
                    return "wns";
                default:
                    throw new ArgumentOutOfRangeException("Unexpected OS '" + Device.RuntimePlatform + "'");
            }
        }
        
        private async Task CallApiToRegisterDevice(string token, string installationId, string pnsType)
        {
            Log.Debug("Registering Device Token: " + token + ", Installation Id: " + installationId
            + ", PNS Type: " + pnsType);

            var deviceReg = new DeviceRegistrationDto
            {
                InstallationId = installationId,
                Token = token,
                Platform = pnsType
            };
            
            await _roamApiService.RegisterDevice(deviceReg);
        }

        private async Task CallApiToDeregisterDevice(string installationId)
        {
            // Unlike registration, this checks only the feature flag, not login state,
            // connectivity or server configuration.
            if (!Feature.IsEnabled<DeviceRegistrationFeature>())
                return;
            
            Log.Debug("Unregistering Device: Installation Id: " + installationId);

            var deviceReg = new DeviceRegistrationDeleteDto
            {
                InstallationId = installationId
            };

            try
            {
                // Any API error here is ignored without logging.
                await _roamApiService.DeregisterDevice(deviceReg);
            }
            catch (Exception)
            {
                //Do nothing
            }
            
        }
    }
}
