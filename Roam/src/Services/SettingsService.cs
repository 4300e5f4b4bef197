/*
 * Keeps the app's connection settings (the server URL, the web app version and the certificate
 * keys pinned for that server) and passes each read or write on to the repository or the
 * pinned-keys service. Creating the service has a side effect: any server URL from the app
 * configuration is validated and written to the repository, replacing a stored value.
 * PinnedCertificatesMaxAgeReached combines the cached keys, max age and last-set time to decide
 * whether the keys must be fetched again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Infrastructure;
using Roam.Utils;
using Serilog;

namespace Roam.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly IDeviceUtils _deviceUtils;
        private readonly IRepository _repository;
        private readonly IDateTimeOffsetProvider _dateTime;
        private readonly IPinnedKeysService _pinnedKeysService;

        public SettingsService(IRepository repository, IDateTimeOffsetProvider dateTime, IPinnedKeysService pinnedKeysService, IDeviceUtils deviceUtils)
        {
            _repository = repository;
            _dateTime = dateTime;
            _pinnedKeysService = pinnedKeysService;
            _deviceUtils = deviceUtils;

            // Runs on every construction, so a non-empty configured URL wins over one the user
            // entered earlier; an invalid configured URL makes the constructor throw
            // ValidationException.
            SetAppConfigServerAddress();
        }

        public DateTimeOffset? GetLastReferenceDataUpdate()
        {
            return _repository.GetLastReferenceDataUpdateLocalTime();
        }

        public void SetServerAddress(string address)
        {
            address = address.TrimEnd('/');

            if (!address.IsValidUrl())
                throw new ValidationException(AppResources.InvalidServerAddress);

            _repository.UpdateServerUrl(address);
        }

        public string GetServerAddress()
        {
            return _repository.GetServerUrl();
        }

        public void SetWebAppVersion(Version version)
        {
            _repository.UpdateWebAppVersion(version.ToString());
        }

        /// <summary>
        /// A missing or unparseable stored value yields new Version(), which is 0.0, rather than
        /// null or an exception.
        /// </summary>
        public Version GetWebAppVersion()
        {
            if (!Version.TryParse(_repository.GetWebAppVersion(), out var version))
                return new Version();

            return version;
        }

        /// <summary>
        /// Logs the count read back from the cache after storing, not the number of keys passed in.
        /// </summary>
        public async Task SetPinnedKeys(string keys, string maxAge)
        {
            await _pinnedKeysService.SetPinnedKeys(keys, maxAge);
            var cachedKeys = _pinnedKeysService.GetCachedKeys();
            Log.Information("Successfully pinned {0} keys from the server", cachedKeys.Count);
        }

        public List<string> GetPinnedKeys()
        {
            return _pinnedKeysService.GetCachedKeys();
        }

        /// <summary>
        /// Returns true when the pinned keys need refreshing. With no keys there is nothing to
        /// refresh, so it returns false. A zero max age or an unset last-set date counts as
        /// expired. Otherwise, keys set at 10:00 with a max age of 3600 seconds expire once the
        /// clock passes 11:00.
        /// </summary>
        public bool PinnedCertificatesMaxAgeReached()
        {
            var currentKeys = _pinnedKeysService.GetCachedKeys();
            Log.Debug("Current keys found: {0}", currentKeys.Count);

            if (currentKeys.Count == 0)
                return false;

            var maxAgeSeconds = _pinnedKeysService.GetCachedMaxAge();
            if (maxAgeSeconds == 0)
                return true;

            var lastSetDate = _pinnedKeysService.GetCachedLastSetDate();
            if (lastSetDate == DateTimeOffset.MinValue)
                return true;

            if (lastSetDate.AddSeconds(maxAgeSeconds) < _dateTime.Now)
            {
                Log.Information("Pinned keys have expired and need to be refreshed");
                return true;
            }

            return false;
        }

        public void ResetPinnedKeys()
        {
            Log.Debug("Resetting Pinned Keys");
            _pinnedKeysService.ResetPinnedKeys();
        }

        public Task InitializePinnedKeys()
        {
            return _pinnedKeysService.InitializePinnedKeys();
        }

        private void SetAppConfigServerAddress()
        {
            if (HasAppConfigServerAddress())
            {
                SetServerAddress(_deviceUtils.GetServerUrlFromAppConfig());
            }
        }

        /// <summary>
        /// An empty or null configured URL counts as no configured address.
        /// </summary>
        public bool HasAppConfigServerAddress()
        {
            return !string.IsNullOrEmpty(_deviceUtils.GetServerUrlFromAppConfig());
        }

        public bool AllowChangeServer()
        {
            return _deviceUtils.AllowChangeServer();
        }
    }
}
