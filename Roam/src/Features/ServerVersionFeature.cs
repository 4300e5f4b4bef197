/*
 * Base for version-gated features: each subclass supplies a minimum, and IsEnabled is true when
 * the settings service's web app version is equal or higher.
 */
using System;
using Roam.Services;

namespace Roam.Features
{
    public abstract class ServerVersionFeature : IFeature
    {
        private readonly ISettingsService _settingsService;
        private readonly Version _minVersion;

        protected ServerVersionFeature(ISettingsService settingsService, Version minVersion)
        {
            _settingsService = settingsService;
            _minVersion = minVersion;
        }

        public virtual bool IsEnabled => _settingsService.GetWebAppVersion() >= _minVersion;
    }
}
