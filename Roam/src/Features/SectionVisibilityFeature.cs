/*
 * Turns on when the server's web app version is at least the minimum given here.
 */
using Roam.Services;

namespace Roam.Features
{
    public class SectionVisibilityFeature : ServerVersionFeature
    {
        public SectionVisibilityFeature(ISettingsService settingsService) 
            : base(settingsService, WebAppVersions.Version2019_1_3)
        {
        }
    }
}
