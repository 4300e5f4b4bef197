/*
 * Turns on when the server's web app version is at least the minimum given here.
 */
using Roam.Services;

namespace Roam.Features
{
    public class AttachNonImageFilesQuestionnaire : ServerVersionFeature
    {
        public AttachNonImageFilesQuestionnaire(ISettingsService settingsService)
            : base(settingsService, WebAppVersions.Version2022_2_0)
        {
        }
    }
}
