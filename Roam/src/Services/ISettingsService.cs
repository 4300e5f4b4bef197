/*
 * Reads and writes the server address, the web app version and pinned-key settings, some
 * synchronously and some asynchronously.
 */
using System;
using System.Collections.Generic;

namespace Roam.Services
{
    public interface ISettingsService
    {
        DateTimeOffset? GetLastReferenceDataUpdate();
        void SetServerAddress(string address);
        string GetServerAddress();
        bool HasAppConfigServerAddress();
        bool AllowChangeServer();
        void SetWebAppVersion(Version version);
        Version GetWebAppVersion();
        /// <summary>
        /// Written as System.Threading.Tasks.Task because that namespace is not imported in this
        /// file.
        /// </summary>
        System.Threading.Tasks.Task SetPinnedKeys(string keys, string age);
        List<string> GetPinnedKeys();
        void ResetPinnedKeys();
        bool PinnedCertificatesMaxAgeReached();
        System.Threading.Tasks.Task InitializePinnedKeys();
    }
}
