/*
 * A plain data holder for the server's mobile settings, with no behaviour of its own. Many values
 * that read as numbers or flags, such as MaxAge, KeepAlive and SkipRootCheck, are kept as strings,
 * so callers do any parsing.
 */
namespace Roam.RestApi
{
    public class MobileConfigResponse
    {
        public string OpenIdAuthenticationUrl { get; set; }
        public string Callback { get; set; }
        public string ClientId { get; set; }
        public string ClientIdiOS { get; set; }
        public string Scopes { get; set; }
        public string Resource { get; set; }
        public string ObtainUsername { get; set; }
        public string UsernameClaim { get; set; }
        public string WebAppVersion { get; set; }
        public string PinnedKeys { get; set; }
        public string MaxAge { get; set; }
        public string RetryConnectivityLength { get; set; }
        public string RetryLength { get; set; }
        public string PollingFrequency { get; set; }
        public string KeepAlive { get; set; }
        public string AllowUserAccountChange { get; set; }
        public string SkipRootCheck { get; set; }
        public string ExpiredPwdCheck { get; set; }
        /// <summary>
        /// These two are nullable, so a null means no value was set, which is kept apart from an
        /// explicit false.
        /// </summary>
        public bool? SystemNotificationsEnabled { get; set; }
        public bool? AllowDualLogin { get; set; }
        public string BingMapsApiKey { get; set; }
        /// <summary>
        /// The int settings fall back to 0 when never set, so 0 cannot be told apart from a missing
        /// value.
        /// </summary>
        public int DeltaDownloadFrequency { get; set; }
        public int MaxDaysWithoutDeltaDownload { get; set; }
        public int AttachmentsMaxSize { get; set; }
        public string AttachmentsWhitelist { get; set; }
        public string[] AccentColorCodes { get; set; }
    }
}
