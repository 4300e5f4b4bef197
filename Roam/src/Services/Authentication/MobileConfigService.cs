/*
 * Fetches the server's mobile configuration, converts the raw response into a MobileConfig, and
 * caches it per server URL. Each call also writes several response values into the repository and
 * settings, including the root and expired-password checks, retry length, delta download settings,
 * attachment limits, accent colours, web app version and pinned keys. It also initialises maps
 * with the received key. A one-slot semaphore serialises calls, so a concurrent caller waits and
 * then usually finds the entry the first call cached. ResetConfigurationCache, called from logout,
 * drops every cached entry.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Data.Model;
using Roam.RestApi;
using Roam.Utils;
using Serilog;
using Xamarin.Forms;
using StringExtensions = Roam.Utils.StringExtensions;

namespace Roam.Services.Authentication
{
    public class MobileConfigService : IMobileConfigService
    {
        private readonly IRoamConfigSettingsApiService _roamConfigSettingsApiService;
        private readonly ISettingsService _settingsService;
        private readonly IRestApiProvider _restApiProvider;
        private readonly IRepository _repository;
        private readonly IDeviceUtils _deviceUtils;
        /// <summary>
        /// Not readonly because ResetConfigurationCache replaces the whole dictionary instead of
        /// clearing it.
        /// </summary>
        private ConcurrentDictionary<string, MobileConfig> _mobileConfigCache;
        /// <summary>
        /// An initial and maximum count of 1 lets only one GetConfiguration body run at a time. The
        /// finally block releases the slot even when the call throws.
        /// </summary>
        private readonly SemaphoreSlim _mobileConfigSemaphore = new SemaphoreSlim(1, 1);

        public MobileConfigService(IRoamConfigSettingsApiService roamConfigSettingsApiService, ISettingsService settingsService, IRestApiProvider restApiProvider, IRepository repository, IDeviceUtils deviceUtils)
        {
            _roamConfigSettingsApiService = roamConfigSettingsApiService;
            _settingsService = settingsService;
            _restApiProvider = restApiProvider;
            _repository = repository;
            _mobileConfigCache = new ConcurrentDictionary<string, MobileConfig>();
            _deviceUtils = deviceUtils;
        }

        public async Task<MobileConfig> GetConfiguration()
        {
            var serverUrl = _repository.GetServerRestUrl();
            return await GetConfiguration(serverUrl);
        }

        public async Task<MobileConfig> GetConfiguration(string serverUrl)
        {
            try
            {
                await _mobileConfigSemaphore.WaitAsync();

                // A cached entry is reused while it is fresh, or after it expires if the device is
                // offline. Otherwise the configuration is fetched again.
                if (_mobileConfigCache.TryGetValue(serverUrl, out var mobileConfig) && await CanUseCache(mobileConfig))
                {
                    return mobileConfig;
                }

                // The response may be null. Every field below is read through ?., so a null
                // response gives a config of empty or default values.
                var mobileConfigResponse = await _roamConfigSettingsApiService.MobileConfig();

                var authorityUrl = mobileConfigResponse?.OpenIdAuthenticationUrl.TreatLiteralNullAsEmpty();
                var clientId = mobileConfigResponse?.ClientId.TreatLiteralNullAsEmpty();
                // Falls back to the general client id whenever the chained expression is null, for
                // example when the whole response is null.
                var clientIdOnIos = mobileConfigResponse?.ClientIdiOS.TreatLiteralNullAsEmpty() ?? clientId;
                var scopes = mobileConfigResponse?.Scopes.TreatLiteralNullAsEmpty();
                var resource = mobileConfigResponse?.Resource.TreatLiteralNullAsEmpty();
                var obtainUsername = mobileConfigResponse?.ObtainUsername.TreatLiteralNullAsEmpty() ?? "";

                // Google is detected by a plain substring match on the authority URL. The same
                // flag selects the Google-style default callback.
                var usingGoogle = !authorityUrl.IsNullOrEmpty() && authorityUrl.Contains("google.com");

                var usernameClaim = mobileConfigResponse?.UsernameClaim.TreatLiteralNullAsEmpty();
                var webAppVersion = mobileConfigResponse?.WebAppVersion.TreatLiteralNullAsEmpty() ?? "";
                var retryConnectivityLength = mobileConfigResponse?.RetryConnectivityLength.TreatLiteralNullAsEmpty() ?? "";
                var retryLength = mobileConfigResponse?.RetryLength.TreatLiteralNullAsEmpty() ?? "";
                var pollingFrequency = mobileConfigResponse?.PollingFrequency.TreatLiteralNullAsEmpty() ?? "";
                var keepAlive = mobileConfigResponse?.KeepAlive.TreatLiteralNullAsEmpty() ?? "";
                var pinnedKeys = mobileConfigResponse?.PinnedKeys;
                var maxAge = mobileConfigResponse?.MaxAge;
                var allowUserAccountChange = mobileConfigResponse?.AllowUserAccountChange.TreatLiteralNullAsEmpty() ?? "";
                var skipRootCheck = mobileConfigResponse?.SkipRootCheck.TreatLiteralNullAsEmpty() ?? "";
                var expiredPwdCheck = mobileConfigResponse?.ExpiredPwdCheck.TreatLiteralNullAsEmpty() ?? "";
                var bingMapsApiKey = mobileConfigResponse?.BingMapsApiKey;               

                // An authority URL that is present but fails IsValidUrl is logged and blanked,
                // which makes IsOpenIdConfigured false for this config.
                if (!authorityUrl.IsNullOrWhiteSpace() && !authorityUrl.IsValidUrl())
                {
                    Log.Error("The OpenId Connect Authority URL {authorityUrl} is not a valid URL.", authorityUrl);
                    authorityUrl = "";
                }

                // A missing or unparsable version becomes new Version(), which is 0.0 and compares
                // lower than any version with a higher major or minor number.
                if (!Version.TryParse(webAppVersion, out var webAppVersionNumber))
                {
                    webAppVersionNumber = new Version();
                }

                // AllowUserAccountChange is true unless the text parses as false: "False" gives
                // false, while "" or "yes" give true. With a null response,
                // SystemNotificationsEnabled defaults to true and AllowDualLogin to false, and an
                // empty resource is stored as null.
                mobileConfig = new MobileConfig
                {
                    AlvovexServerUrl = serverUrl,
                    AuthorityUrl = authorityUrl,
                    Callback = getCallbackFromConfigResponse(mobileConfigResponse, usingGoogle),
                    ClientId = clientId,
                    ClientIdiOS = clientIdOnIos,
                    CustomScopes = scopes,
                    Resource = resource.HasValue() ? resource : null,
                    CallUserInfo = obtainUsername.Equals("CallUserInfo"),
                    UsingGoogleOpenId = usingGoogle,
                    UsernameClaim = usernameClaim,
                    WebAppVersion = webAppVersionNumber,
                    AllowUserAccountChange = !bool.TryParse(allowUserAccountChange, out var allowUserAccountChangeResult) || allowUserAccountChangeResult,
                    SystemNotificationsEnabled = mobileConfigResponse?.SystemNotificationsEnabled ?? true,
                    AllowDualLogin = mobileConfigResponse?.AllowDualLogin ?? false
                };

                // The opposite default to AllowUserAccountChange: these flags are saved as true
                // only when the text parses as true, so a missing value saves false.
                _repository.SaveSetting(RoamSetting.SkipRootCheck, bool.TryParse(skipRootCheck, out var skipResult) && skipResult);
                _repository.SaveSetting(RoamSetting.ExpiredPwdCheck, bool.TryParse(expiredPwdCheck, out var expiredResult) && expiredResult);

                // The connectivity retry length goes to the repository, not to the config, and
                // only when it parses as an integer.
                if (!string.IsNullOrEmpty(retryConnectivityLength) && int.TryParse(retryConnectivityLength, out var retryConnectivityLengthInSeconds))
                {
                    _repository.UpdateRetryConnectivityLength(retryConnectivityLengthInSeconds);
                }

                // RetryLength and PollingFrequency are set together, and only when both parse. If
                // either one is missing or invalid, both stay 0.
                if (!string.IsNullOrEmpty(retryLength) && int.TryParse(retryLength, out var retryLengthInSeconds)
                    && !string.IsNullOrEmpty(pollingFrequency) && int.TryParse(pollingFrequency, out var pollingFrequencyInSeconds))
                {
                    mobileConfig.RetryLength = retryLengthInSeconds;
                    mobileConfig.PollingFrequency = pollingFrequencyInSeconds;
                }

                if (!string.IsNullOrEmpty(keepAlive) && int.TryParse(keepAlive, out var keepAliveLength))
                {
                    mobileConfig.KeepAlive = keepAliveLength;
                }

                // These are saved only when a response exists, so a null response leaves the
                // earlier values in the repository unchanged.
                if (mobileConfigResponse != null)
                {
                    _repository.SaveSetting(RoamSetting.DeltaDownloadFrequency, mobileConfigResponse.DeltaDownloadFrequency);
                    _repository.SaveSetting(RoamSetting.MaxDaysWithoutDeltaDownload, mobileConfigResponse.MaxDaysWithoutDeltaDownload);
                }
                // The entry is cached before the remaining side effects run. If one of those
                // throws, the exception reaches the caller but the cached config stays for later
                // calls.
                _mobileConfigCache[serverUrl] = mobileConfig;

                _settingsService.SetWebAppVersion(webAppVersionNumber);
                _deviceUtils.InitMaps(bingMapsApiKey);

                // Pinned keys are stored only when both the keys and the max age are present. The
                // HTTP client is reset only after the new keys are saved.
                if (!string.IsNullOrWhiteSpace(pinnedKeys) && !string.IsNullOrWhiteSpace(maxAge))
                {
                    await _settingsService.SetPinnedKeys(pinnedKeys, maxAge);
                    _restApiProvider.ResetHttpClient();
                }

                if (mobileConfigResponse != null)
                {
                    _repository.SaveSetting(RoamSetting.AttachmentsMaxSize, mobileConfigResponse.AttachmentsMaxSize);
                    _repository.SaveSetting(RoamSetting.AttachmentsWhitelist, mobileConfigResponse.AttachmentsWhitelist);
                }

                // Colour codes are joined with commas, so entries a and b become "a,b". When the
                // response has none, null is saved, which replaces any earlier value.
                var colorCodes = mobileConfigResponse?.AccentColorCodes != null ? string.Join(",", mobileConfigResponse.AccentColorCodes) : null;
                _repository.SaveSetting(RoamSetting.AccentColorCodes, colorCodes);

                return mobileConfig;
            }
            finally
            {
                _mobileConfigSemaphore.Release();
            }
        }

        /// <summary>
        /// Uses the response's callback when it is non-empty. Otherwise it picks one of two
        /// built-in defaults, depending on whether Google is the OpenID provider.
        /// </summary>
        private string getCallbackFromConfigResponse(MobileConfigResponse mobileConfig, bool usingGoogle)
        {
            var callback = mobileConfig?.Callback.TreatLiteralNullAsEmpty();
            if (string.IsNullOrEmpty(callback))
            {
                callback = usingGoogle
                    ? "com.example.roam5:/oidc-callback"
                    : "alvovex-roam-auth://oidc-callback";
            }

            return callback;
        }


        /// <summary>
        /// A fresh entry is always usable. An expired entry is usable only when App.ConnectivityOn
        /// reports no connection, so an offline device keeps the last config instead of fetching.
        /// </summary>
        private async Task<bool> CanUseCache(MobileConfig config)
        {
            var canUse = config.IsActive;

            if (!canUse)
            {
                canUse = !await App.ConnectivityOn();
            }

            return canUse;
        }

        /// <summary>
        /// Replaces the dictionary so every server's entry is dropped at once, and the next
        /// GetConfiguration for any URL fetches again.
        /// </summary>
        public void ResetConfigurationCache()
        {
            _mobileConfigCache = new ConcurrentDictionary<string, MobileConfig>();
        }
    }
}
