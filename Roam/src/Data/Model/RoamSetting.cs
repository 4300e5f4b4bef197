/*
 * Keys accepted by IRepository.SaveSetting. Every member has an explicit number from 1 to 26 with
 * no gaps, so the next free number is 27. Changing an existing number changes the integer that
 * name converts to.
 */
using Roam.Data.QueryBuilder;

namespace Roam.Data.Model
{
    public enum RoamSetting
    {
        ServerUrl = 1,
        IsLoggedIn = 2,
        IsUrlVerified = 3,
        LastFormsUpdate = 4,
        LastRefDataUpdateLocalTime = 5,
        UserId = 6,
        LoginType = 7,
        WebAppVersion = 8,
        InstallationId = 9,
        PushNotificationServiceToken = 10,
        IsPnsTokenSyncedToServer = 11,
        RetryConnectivityLength = 12,
        SkipRootCheck = 13,
        LoginPassword = 14,
        HomePage = 15,
        QuestionnaireTemplateLastModified = 16,
        QuestionnaireTemplateLastDelete = 17,
        DeltaDownloadFrequency = 18,
        LastRefDataUpdateServerTime = 19,
        ExpiredPwdCheck = 20,
        MaxDaysWithoutDeltaDownload = 21,
        WalkthroughTemplateLastModified = 22,
        WalkthroughTemplateLastDelete = 23,
        AttachmentsMaxSize = 24,
        AttachmentsWhitelist = 25,
        AccentColorCodes = 26
    }
}
