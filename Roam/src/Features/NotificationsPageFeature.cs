/*
 * Enabled once the server web app version reaches the minimum passed to the base.
 */
using Roam.Services;

namespace Roam.Features
{
    public class NotificationsPageFeature : ServerVersionFeature
    {
        public NotificationsPageFeature(ISettingsService settingsService) 
            : base(settingsService, WebAppVersions.Version10_1_1)
        {
        }
    }
}
