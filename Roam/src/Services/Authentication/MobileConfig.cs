/*
 * Holds one server's mobile configuration as built by MobileConfigService. Each instance is fresh
 * for five minutes from the moment it is created.
 */
using System;
using System.Linq;

namespace Roam.Services.Authentication
{
    public class MobileConfig
    {
        /// <summary>
        /// Fixed when the object is constructed and compared against the current time by IsActive.
        /// An instance created at 10:00 is active until 10:05.
        /// </summary>
        private readonly DateTimeOffset _expiryDateTime = DateTimeOffset.Now.AddMinutes(5);

        public MobileConfig()
        {
            
        }

        public string AlvovexServerUrl { get; set; }
        public string AuthorityUrl { get; set; }
        public string Callback { get; set; }
        public bool UsingGoogleOpenId { get; set; }
        public string ClientId { get; set; }
        public string ClientIdiOS { get; set; }
        public string CustomScopes { get; set; }
        public string Resource { get; set; }
        public bool CallUserInfo { get; set; }
        public string UsernameClaim { get; set; }
        public Version WebAppVersion { get; set; }
        public int RetryLength { get; set; }
        public int PollingFrequency { get; set; }
        public int KeepAlive { get; set; }
        /// <summary>
        /// True only when the server URL, authority URL and client id are all non-blank; a value of
        /// only whitespace counts as missing.
        /// </summary>
        public bool IsOpenIdConfigured => new[] { AlvovexServerUrl, AuthorityUrl, ClientId }.All(s => !string.IsNullOrWhiteSpace(s));
        public bool IsActive => DateTimeOffset.Now < _expiryDateTime;
        public bool AllowUserAccountChange { get; set; }
        public bool SystemNotificationsEnabled { get; set; }
        public int AttachmentsMaxSize { get; set; }
        public string AttachmentsWhitelist { get; set; }
        public bool AllowDualLogin { get; set; }
    }
}
