/*
 * Stores pinned keys, their max age and the last-updated date. The Get methods are asynchronous,
 * while the GetCached methods answer synchronously and return keys as a List rather than an array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Roam.Services
{
    public interface IPinnedKeysService
    {
        Task SetPinnedKeys(string keys, string maxAge);
        Task SetLastUpdatedDate(string value);
        Task SetMaxAge(string value);
        void ResetPinnedKeys();
        Task<string[]> GetPinnedKeys();
        Task<int> GetMaxAge();
        Task<DateTimeOffset> GetLastUpdatedDate();
        Task InitializePinnedKeys();
        List<string> GetCachedKeys();
        int GetCachedMaxAge();
        DateTimeOffset GetCachedLastSetDate();
        bool UsingPinnedKeys();
    }
}
