/*
 * Turns on when the server's web app version is at least the minimum given here.
 */
using Roam.Services;

namespace Roam.Features
{
    public class OpenIdRoamScopesFeature : ServerVersionFeature
    {
        public OpenIdRoamScopesFeature(ISettingsService settingsService) 
            : base(settingsService, WebAppVersions.Version2021_0_0)
        {
        }
    }
}
