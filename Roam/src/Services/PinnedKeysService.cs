/*
 * Keeps the pinned certificate public keys sent by the server, together with a max-age in seconds
 * and the time they were set. Values are written to device storage and cached in fields.
 * SetPinnedKeys and InitializePinnedKeys fill the cache, and the GetCached methods return it
 * without touching storage. Until one of those runs, the cached getters return an empty list, zero
 * and the default date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Roam.Infrastructure;
using Roam.Utils;
using Serilog;
using Xamarin.Essentials;

namespace Roam.Services
{
    public class PinnedKeysService : IPinnedKeysService
    {
        private readonly IDateTimeOffsetProvider _dateTime;
        private readonly IDeviceUtils _deviceUtils;

        private List<string> _keys;
        private int _maxAge;
        private DateTimeOffset _setDate;

        public PinnedKeysService(IDateTimeOffsetProvider dateTime, IDeviceUtils deviceUtils)
        {
            _dateTime = dateTime;
            _deviceUtils = deviceUtils;
            _keys = new List<string>();
        }

        public async Task SetPinnedKeys(string keys, string maxAge)
        {
            // Stored and cached values are cleared first, so an invalid keys or max-age value
            // leaves no pinned keys rather than the old ones.
            ResetPinnedKeys();
            if (keys.IsNullOrWhiteSpace())
            {
                Log.Information("Invalid public key from server");
                return;
            }

            // Max-age must parse as an integer. The parsed number is discarded and the original
            // text is what gets stored.
            if (!int.TryParse(maxAge, out int _))
            {
                Log.Information("Invalid max-age recieved from server");
                return;
            }

            await _deviceUtils.SetAsync("RoamPinnedCerts", keys);
            await _deviceUtils.SetAsync("RoamPinnedCertMaxAgeInSeconds", maxAge);
            // Stored as text from the provider's current time; GetLastUpdatedDate parses it back.
            await _deviceUtils.SetAsync("RoamPinnedCertsSetDate", _dateTime.Now.ToString());

            // The cache is refilled by reading back through the getters, so it reflects the comma
            // split and the clamping of a negative max-age to zero.
            var storedKeys = await GetPinnedKeys();
            _keys = storedKeys.ToList();

            var storedMaxAge = await GetMaxAge();
            _maxAge = storedMaxAge;

            var storedDate = await GetLastUpdatedDate();
            _setDate = storedDate;
        }

        public async Task SetLastUpdatedDate(string value)
        {
            // An unparseable value leaves date at its default, so DateTimeOffset.MinValue is
            // stored. Like SetMaxAge, this writes storage only and leaves the cached fields
            // unchanged.
            var _ = DateTimeOffset.TryParse(value, out var date);
            await _deviceUtils.SetAsync("RoamPinnedCertsSetDate", date.ToString());
        }

        public async Task SetMaxAge(string value)
        {
            // An unparseable value stores "0".
            var _ = int.TryParse(value, out var maxAge);
            await _deviceUtils.SetAsync("RoamPinnedCertMaxAgeInSeconds", maxAge.ToString());
        }

        public void ResetPinnedKeys()
        {
            Log.Debug("Resetting Pinned Keys");
            SecureStorage.Remove("RoamPinnedCerts");
            SecureStorage.Remove("RoamPinnedCertsSetDate");
            SecureStorage.Remove("RoamPinnedCertMaxAgeInSeconds");
            _keys = new List<string>();
            _maxAge = 0;
            _setDate = DateTimeOffset.MinValue;
        }

        public async Task<DateTimeOffset> GetLastUpdatedDate()
        {
            // Missing or unparseable text yields DateTimeOffset.MinValue.
            var _ = DateTimeOffset.TryParse(await SecureStorage.GetAsync("RoamPinnedCertsSetDate"), out var date);
            return date;
        }

        public async Task<int> GetMaxAge()
        {
            var _ = int.TryParse(await SecureStorage.GetAsync("RoamPinnedCertMaxAgeInSeconds"), out var age);
            // Missing or unparseable text gives 0, and a negative value such as -5 is also
            // returned as 0.
            return age < 0 ? 0 : age;
        }

        public async Task<string[]> GetPinnedKeys()
        {
            var keys = await SecureStorage.GetAsync("RoamPinnedCerts");
            if (keys.IsNullOrEmpty())
            {
                Log.Debug("No keys found");
                return new string[]{};
            }

            Log.Debug("Found existing keys");
            // Keys are kept as one comma-separated string, so "a,b" gives two keys. Surrounding
            // spaces are not trimmed.
            return keys.Split(',');
        }

        public async Task InitializePinnedKeys()
        {
            var keys = await GetPinnedKeys();
            _keys = keys.ToList();

            var lastUpdatedDate = await GetLastUpdatedDate();
            _setDate = lastUpdatedDate;

            var maxAge = await GetMaxAge();
            _maxAge = maxAge;
        }

        public List<string> GetCachedKeys()
        {
            return _keys;
        }

        public int GetCachedMaxAge()
        {
            return _maxAge;
        }

        public DateTimeOffset GetCachedLastSetDate()
        {
            return _setDate;
        }

        public bool UsingPinnedKeys()
        {
            // Reads storage, not the cache, and is true only when at least one stored key exists.
            return GetPinnedKeys() != null && GetPinnedKeys().Result.Length > 0;
        }
    }
}
