/*
 * Turns on when the server's web app version is at least the minimum given here.
 */
using Roam.Services;

namespace Roam.Features
{
    public class LongRunningRESTFeature : ServerVersionFeature
    {
        public LongRunningRESTFeature(ISettingsService settingsService) 
            : base(settingsService, WebAppVersions.Version2020_1_1)
        {
        }
    }
}
