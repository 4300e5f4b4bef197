/*
 * Enabled once the server web app version reaches the minimum passed to the base.
 */
using Roam.Services;

namespace Roam.Features
{
    public class AttachNonImageFilesFeature : ServerVersionFeature
    {
        public AttachNonImageFilesFeature(ISettingsService settingsService)
            : base(settingsService, WebAppVersions.Version2022_0_0)
        {
        }
    }
}
