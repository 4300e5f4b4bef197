/*
 * Internal version gate: enabled only when the server web app version meets this minimum.
 */
using Roam.Services;

namespace Roam.Features
{
    internal class CanSaveEmptyFileFieldsFeature : ServerVersionFeature
    {
        public CanSaveEmptyFileFieldsFeature(ISettingsService settingsService)
            : base(settingsService, WebAppVersions.Version2023_0_0)
        {
        }
    }
}
