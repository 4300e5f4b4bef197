/*
 * Gates custom styling on the server web app version, except on UWP, where it is always off.
 */
using Roam.Services;
using Xamarin.Forms;

namespace Roam.Features
{
    public class CustomStylingFeature : ServerVersionFeature
    {
        public CustomStylingFeature(ISettingsService settingsService) 
            : base(settingsService, WebAppVersions.Version2022_3_0)
        {
        }

        public override bool IsEnabled
        {
            get
            {
                // On UWP, short-circuiting skips the version lookup.
                return Device.RuntimePlatform != Device.UWP && base.IsEnabled;
            }
        }
    }
}
