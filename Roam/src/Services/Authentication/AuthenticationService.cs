/*
 * Puts the two login mechanisms, basic credentials and OpenID Connect, behind one service. The
 * repository records which mechanism succeeded, so Logout and GetAuthenticationHeader later
 * dispatch to that same mechanism. A successful login also starts the keep-alive service. The
 * server checks compare the web app version reported in MobileConfig against fixed version
 * thresholds. Logout calls the mechanism-specific logout and then clears cached configuration,
 * pinned keys, stored data, cookies, keep-alive and styling.
 */
using System;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Data.Model;
using Roam.RestApi;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.Services.Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly IBasicAuthenticationService _basicAuthenticationService;
        private readonly IMobileConfigService _mobileConfigService;
        private readonly IOpenIdConnectService _openIdConnectService;
        private readonly IRepository _repository;
        private readonly IRestApiProvider _restApiProvider;
        private readonly ISettingsService _settingsService;
        private readonly IKeepAliveService _keepAliveService;
        private readonly IStyleService _styleService;

        public AuthenticationService
        (
            IBasicAuthenticationService basicAuthenticationService,
            IMobileConfigService mobileConfigService,
            IOpenIdConnectService openIdConnectService,
            IRepository repository,
            IRestApiProvider restApiProvider,
            ISettingsService settingsService,
            IKeepAliveService keepAliveService,
            IStyleService styleService
        )
        {
            _basicAuthenticationService = basicAuthenticationService;
            _mobileConfigService = mobileConfigService;
            _openIdConnectService = openIdConnectService;
            _repository = repository;
            _restApiProvider = restApiProvider;
            _settingsService = settingsService;
            _keepAliveService = keepAliveService;
            _styleService = styleService;
        }

        public LoginType GetLoginType()
        {
            return _repository.GetLoginType();
        }

        /// <summary>
        /// Any WebAppVersion below WebAppVersions.Version2021_1_5 is incompatible on UWP. A version
        /// text that failed to parse arrives as an empty Version (0.0) from MobileConfigService and
        /// compares low here. This method never returns CompatibleNotConfigured.
        /// </summary>
        public ServerCompatibility IsServerValidForUWP(MobileConfig config)
        {
            if (config.WebAppVersion < WebAppVersions.Version2021_1_5)
            {
                Serilog.Log.Debug($@"Incompatible Roam Version. API Version {config.WebAppVersion} detected not suitable for UWP.");
                return ServerCompatibility.Incompatible;
            }
                       
            return ServerCompatibility.CompatibleAndConfigured;
        }
        
        /// <summary>
        /// Versions below Version10_0_1 are Incompatible; otherwise the result depends on whether
        /// the OpenID settings are complete. Only when reading the config throws, for example on a
        /// null config, does it probe the server for a pre-v10 endpoint with a five-second timeout.
        /// If that probe finds none, it returns Undetermined.
        /// </summary>
        public async Task<ServerCompatibility> IsConfiguredForOpenIdConnect(string serverUrl, MobileConfig config) 
        {
            try
            {
                if (config.WebAppVersion < WebAppVersions.Version10_0_1)
                {
                    Serilog.Log.Debug($@"Incompatible Roam Version. API Version {config.WebAppVersion} detected.");
                    return ServerCompatibility.Incompatible;
                }
                
                return config.IsOpenIdConfigured 
                    ? ServerCompatibility.CompatibleAndConfigured 
                    : ServerCompatibility.CompatibleNotConfigured;
            }
            catch (Exception exception)
            {
                Serilog.Log.Debug(exception, exception.Message);
            }

            if (await RestApiUtils.IsOldEndPointFound(serverUrl, TimeSpan.FromSeconds(5)))
            {
                Serilog.Log.Debug("Incompatible Roam Version. Pre v10 API endpoint found.");
                return ServerCompatibility.Incompatible;
            }

            return ServerCompatibility.Undetermined;
        }

        public async Task<AuthenticationStatus> LoginWithOpenIdConnect()
        {
            var authStatus = await _openIdConnectService.Login();
            return await ProcessLoginResult(LoginType.LoggedInViaOidc, authStatus);
        }

        public async Task<AuthenticationStatus> LoginWithBasicAuthentication(string username, string password)
        {
            var authStatus = await _basicAuthenticationService.Authenticate(username, password);
            return await ProcessLoginResult(LoginType.LoggedInViaBasicAuth, authStatus);
        }

        /// <summary>
        /// Only an Ok status saves the login type and starts keep-alive. Any other status passes
        /// through untouched, so a failed attempt leaves the previously recorded login type in
        /// place.
        /// </summary>
        private async Task<AuthenticationStatus> ProcessLoginResult(LoginType loginType, AuthenticationStatus authStatus)
        {
            if (authStatus == AuthenticationStatus.Ok)
            {
                _repository.UpdateLoginType(loginType);
                await _keepAliveService.Start();
            }

            return authStatus;
        }

        /// <summary>
        /// The login type is read before it is reset to NotLoggedIn, because it decides which
        /// mechanism's logout to call. When no one is logged in, neither mechanism is called, but
        /// the shared cleanup below still runs.
        /// </summary>
        public async Task Logout()
        {
            var loginType = GetLoginType();

            if (loginType == LoginType.LoggedInViaBasicAuth)
            {
                _basicAuthenticationService.Logout();
            }
            else if (loginType == LoginType.LoggedInViaOidc)
            {
                await _openIdConnectService.Logout();
            }

            _mobileConfigService.ResetConfigurationCache();
            _settingsService.ResetPinnedKeys();
            _repository.ResetAllData();
            _repository.UpdateLoginType(LoginType.NotLoggedIn);
            _restApiProvider.ClearCookies(); 
            _keepAliveService.Stop();
            _styleService.UpdateStyling();
        }

        /// <summary>
        /// Returns the header for whichever mechanism is recorded, or an empty string when the
        /// login type is NotLoggedIn or any other value.
        /// </summary>
        public async Task<string> GetAuthenticationHeader()
        {
            var loginType = GetLoginType();

            if (loginType == LoginType.LoggedInViaBasicAuth)
            {
                return _basicAuthenticationService.GetAuthorisationHeader();
            }

            if (loginType == LoginType.LoggedInViaOidc)
            {
                return await _openIdConnectService.GetAuthorisationHeader();
            }

            return "";
        }
    }
}
