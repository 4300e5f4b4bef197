/*
 * Runs OpenID Connect login, token refresh and logout through IdentityModel's OidcClient,
 * configured from the server's mobile config. Login runs the browser code flow, confirms it with
 * the app's login API and resolves a username. It wipes local data when a different user signs in,
 * then stores the access, ID and refresh tokens in the secure repository. AccessToken lets one
 * caller at a time check the token and refreshes it when it is within five minutes of expiry.
 * After a refresh failure, every later AccessToken call throws until the next successful Login.
 * Logout ends the provider session and always clears the stored tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Roam.Data;
using Roam.Features;
using Roam.Infrastructure;
using Roam.RestApi;
using Roam.Utils;
using Serilog;
using Xamarin.Forms;
using IBrowser = IdentityModel.OidcClient.Browser.IBrowser;

namespace Roam.Services.Authentication
{
    public class OpenIdConnectService : IOpenIdConnectService
    {
        private const string AccessTokenCacheKey = "AccessTokenCacheKey";
        private const string IdTokenCacheKey = "IdTokenCacheKey";
        private const string RefreshTokenCacheKey = "RefreshTokenCacheKey";

        private readonly IDateTimeOffsetProvider _dateTimeOffsetProvider;
        private readonly ISecureRepository _secureRepository;
        private readonly IRepository _repository;
        private readonly IRoamLoginApiService _roamLoginApiService;
        private readonly IBrowser _browser;
        private readonly IMobileConfigService _mobileConfigService;
        private readonly IAuthenticationResponseService _authenticationResponseService;
        /// <summary>
        /// Cached client, valid only for the server address in _serverAddress.
        /// </summary>
        private OidcClient _client;
        /// <summary>
        /// Result of the last browser login; GetUsername reads its tokens from here.
        /// </summary>
        private LoginResult _result;
        private string _serverAddress;
        /// <summary>
        /// Set when a refresh fails and cleared only by a successful Login.
        /// </summary>
        private bool _isRefreshTokenInvalid;
        /// <summary>
        /// A single permit, so concurrent AccessToken calls cannot refresh at the same time.
        /// </summary>
        private readonly SemaphoreSlim _tokenRefreshSamaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// A token expiring at 10:00 is refreshed by any call from 09:55 on.
        /// </summary>
        private static readonly TimeSpan AccessTokenRefreshThreshold = TimeSpan.FromMinutes(5);

        public OpenIdConnectService(IRoamLoginApiService roamLoginApiService,
            IBrowser browser,
            ISecureRepository secureRepository,
            IRepository repository,
            IDateTimeOffsetProvider dateTimeOffsetProvider,
            IMobileConfigService mobileConfigService,
            IAuthenticationResponseService authenticationResponseService)
        {
            _roamLoginApiService = roamLoginApiService;
            _browser = browser;
            _secureRepository = secureRepository;
            _repository = repository;
            _dateTimeOffsetProvider = dateTimeOffsetProvider;
            _mobileConfigService = mobileConfigService;
            _authenticationResponseService = authenticationResponseService;
        }

        /// <summary>
        /// iOS gets ClientIdiOS, and all other platforms get ClientId. The callback serves as both
        /// the login and logout redirect. Discovery skips issuer-name and endpoint checks.
        /// LoadProfile is off, so user info is fetched only by GetUsername when the config asks for
        /// it.
        /// </summary>
        private OidcClient CreateOidcClient(MobileConfig config)
        {
            var scopes = GetScopes(config.CustomScopes, config.UsingGoogleOpenId);
            var options = new OidcClientOptions
            {
                Authority = config.AuthorityUrl,
                ClientId = Device.RuntimePlatform == Device.iOS ? config.ClientIdiOS : config.ClientId,
                Scope = scopes,
                RedirectUri = config.Callback,
                PostLogoutRedirectUri = config.Callback,
                Browser = _browser,
                Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode,
                ResponseMode = OidcClientOptions.AuthorizeResponseMode.FormPost,
                LoadProfile = false,
                Policy = new Policy
                {
                    Discovery = new IdentityModel.Client.DiscoveryPolicy()
                    {
                        ValidateIssuerName = false,
                        ValidateEndpoints = false
                    },
                    RequireAccessTokenHash = false
                }
            };

            return new OidcClient(options);
        }

        private async Task<MobileConfig> GetMobileConfig()
        {
            var url = _repository.GetServerRestUrl();
            return await _mobileConfigService.GetConfiguration(url);
        }

        /// <summary>
        /// The client is rebuilt only when the server URL changes. A config change at the same URL,
        /// such as a new client id, keeps the old client.
        /// </summary>
        private OidcClient GetOidcClient(MobileConfig mobileConfig)
        {
            //Remake the client only if necessary
            if (_client == null || _serverAddress != mobileConfig.AlvovexServerUrl)
            {
                _serverAddress = mobileConfig.AlvovexServerUrl;
                _client = CreateOidcClient(mobileConfig);
            }
            return _client;
        }

        /// <summary>
        /// With the feature on, the result is "openid" plus the custom scopes, and a null custom
        /// value yields "openid ". Otherwise Google gets "openid email", and others get
        /// "offline_access openid email". Custom "profile" then gives "profile offline_access
        /// openid email".
        /// </summary>
        private static string GetScopes(string customScopes, bool usingGoogleOpenId)
        {
            if (Feature.IsEnabled<OpenIdRoamScopesFeature>())
            {
                const string openIdScope = "openid";
                return string.Join(" ", openIdScope, customScopes);
            }

            var scopes = "openid email";
            if (!usingGoogleOpenId)
            {
                //Required to get refresh token from Okta and ADFS
                scopes = "offline_access " + scopes;
            }
            if (!customScopes.IsNullOrWhiteSpace())
            {
                scopes = customScopes + " " + scopes;
            }

            return scopes;
        }

        /// <summary>
        /// Ok requires a successful browser login, a "successful" API reply and a non-empty
        /// username; any other outcome is Unauthorized. Browser errors become Cancelled or Error.
        /// Any thrown exception is mapped by ProcessAuthenticationError.
        /// </summary>
        public async Task<AuthenticationStatus> Login()
        {
            try
            {
                var mobileConfig = await GetMobileConfig();
                var oidcClient = GetOidcClient(mobileConfig);

                var extraParameters = new Dictionary<string, string>();
                //Needed to make Okta and Azure work
                if (mobileConfig.Resource != null)
                {
                    extraParameters["resource"] = mobileConfig.Resource;
                }
                //Needed for Google to return a refresh token
                if (mobileConfig.UsingGoogleOpenId)
                {
                    extraParameters["access_type"] = "offline";
                }
                var loginRequest = new LoginRequest();
                // Extra parameters are attached only when at least one was added.
                if (extraParameters.Any())
                {
                    loginRequest.FrontChannelExtraParameters = extraParameters;
                }

                _result = await oidcClient.LoginAsync(loginRequest);
                if (_result.IsError)
                {
                    return GetErrorStatus(_result.Error);
                }

                var authHeader = "Bearer " + _result.AccessToken;
                var loginSuccessful = false;
                if (await LoginViaApi(authHeader))
                {
                    var username = await GetUsername(mobileConfig, oidcClient);
                    loginSuccessful = !username.IsNullOrEmpty<char>();
                    if (loginSuccessful)
                    {
                        var storedUser = _repository.GetUserId();
                        // Local data is wiped only when a different user was stored. The
                        // comparison ignores case, so "Ann" and "ann" keep the data.
                        if (storedUser.HasValue() && !storedUser.CaseInsensitiveEquals(username))
                        {
                            _repository.ResetAllData();
                        }

                        _repository.UpdateUserId(username);

                        // Tokens are stored only on full success; a failed login leaves earlier
                        // tokens in place.
                        AddTokensToCache(_result);
                        // Lifts the refresh-failure latch so AccessToken works again.
                        _isRefreshTokenInvalid = false;
                    }
                }
                return loginSuccessful ? AuthenticationStatus.Ok : AuthenticationStatus.Unauthorized;
            }
            catch (Exception ex)
            {
                return _authenticationResponseService.ProcessAuthenticationError(ex);
            }
        }

        private AuthenticationStatus GetErrorStatus(string error)
        {
            BrowserResultType browserResult;
            // The error text is parsed as a BrowserResultType name. Only UserCancel maps to
            // Cancelled; any other or unparseable text is Error.
            if (Enum.TryParse(error, out browserResult) && browserResult == BrowserResultType.UserCancel)
            {
                return AuthenticationStatus.Cancelled;
            }

            return AuthenticationStatus.Error;
        }

        private async Task<string> GetUsername(MobileConfig mobileConfig, OidcClient oidcClient)
        {
            if (mobileConfig.CallUserInfo)
            {
                var userInfo = await oidcClient.GetUserInfoAsync(_result.AccessToken);
                // First throws when no claim has the configured type; Login's catch handles it.
                return userInfo.Claims.First(c => c.Type == mobileConfig.UsernameClaim).Value;
            }

            // Uses the ID token's subject claim, read with ReadJwtToken, which does not check the
            // signature.
            return new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken(_result.IdentityToken).Subject;
        }

        private async Task<bool> LoginViaApi(string authHeader)
        {
            var response = await _roamLoginApiService.Login(authHeader);
            // Exact, case-sensitive match.
            return response.Login == "successful";
        }

        /// <summary>
        /// Each token is written only when non-empty, so a reply without a refresh token keeps any
        /// stored one.
        /// </summary>
        private void AddTokensToCache(LoginResult result)
        {
            if (result.AccessToken.HasValue())
            {
                _secureRepository.Set(AccessTokenCacheKey, new OpenIdAccessToken(result.AccessToken, result.AccessTokenExpiration));
            }
            if (result.IdentityToken.HasValue())
            {
                _secureRepository.Set(IdTokenCacheKey, new OpenIdToken(result.IdentityToken));
            }

            if (result.RefreshToken.HasValue())
            {
                _secureRepository.Set(RefreshTokenCacheKey, new OpenIdToken(result.RefreshToken));
            }
        }

        private void ClearTokensFromCache()
        {
            _secureRepository.Remove(AccessTokenCacheKey);
            _secureRepository.Remove(IdTokenCacheKey);
            _secureRepository.Remove(RefreshTokenCacheKey);
        }

        public async Task<string> AccessToken()
        {
            try
            {
                await _tokenRefreshSamaphore.WaitAsync();

                // Latched after an earlier refresh failure; fails fast without contacting the
                // provider.
                if (_isRefreshTokenInvalid)
                {
                    throw new RefreshTokenException("Refresh token is invalid.");
                }

                var accessToken = _secureRepository.Get<OpenIdAccessToken>(AccessTokenCacheKey);

                // With no stored token, ExpiresOn is null and the lifted comparison is false. No
                // refresh happens and null is returned.
                if ((_dateTimeOffsetProvider.Now + AccessTokenRefreshThreshold) > accessToken?.ExpiresOn)
                {
                    accessToken = await TryRefreshAccessToken(accessToken);
                }

                return accessToken?.Value;
            }
            catch (RefreshTokenException ex)
            {
                Log.Error(ex, "Could not refresh access token");
                _isRefreshTokenInvalid = true;
                throw ex;
            }
            finally
            {
                _tokenRefreshSamaphore.Release();
            }
        }

        /// <summary>
        /// The first attempt sends no scope. On error it retries once with an explicit scope, and a
        /// second error throws RefreshTokenException with the provider's error. Recursion is at
        /// most two levels deep.
        /// </summary>
        private async Task<OpenIdAccessToken> TryRefreshAccessToken(OpenIdAccessToken currentAccessToken, bool retryRefreshOnError = true)
        {
            var refreshToken = _secureRepository.Get<OpenIdToken>(RefreshTokenCacheKey);
            if (refreshToken == null)
            {
                throw new RefreshTokenException("Refresh token is null.");
            }
            

            var accessToken = currentAccessToken;
            var mobileConfig = await GetMobileConfig();
            var oidcClient = GetOidcClient(mobileConfig);
            // Passes false for Google regardless of config, so offline_access is included whenever
            // the feature is off.
            var scopes = GetScopes(mobileConfig.CustomScopes, false);
            var parameters = new Dictionary<string, string>();
            if (!retryRefreshOnError)
            {
                parameters.Add("scope", scopes);
            }

            var result = await oidcClient.RefreshTokenAsync(refreshToken.Value, parameters);

            if (result.IsError)
            {
                if (retryRefreshOnError)
                {
                    return await TryRefreshAccessToken(currentAccessToken, retryRefreshOnError: false);
                }

                throw new RefreshTokenException(result.Error);
            }

            // If the reply has no access token, the old one is returned, even if it is near
            // expiry.
            if (result.AccessToken.HasValue())
            {
                // Expiry counts from now: ExpiresIn 3600 at 09:00 gives 10:00, so refresh starts
                // at 09:55.
                var expiresOn = _dateTimeOffsetProvider.Now.AddSeconds(result.ExpiresIn);
                accessToken = new OpenIdAccessToken(result.AccessToken, expiresOn);
                _secureRepository.Set(AccessTokenCacheKey, accessToken);
            }

            if (result.IdentityToken.HasValue())
            {
                _secureRepository.Set(IdTokenCacheKey, new OpenIdToken(result.IdentityToken));
            }

            if (result.RefreshToken.HasValue())
            {
                _secureRepository.Set(RefreshTokenCacheKey, new OpenIdToken(result.RefreshToken));
            }

            return accessToken;
        }

        public async Task<string> GetAuthorisationHeader()
        {
            var accessToken = await AccessToken();
            // A null token yields the header "Bearer ".
            return "Bearer " + accessToken;
        }

        /// <summary>
        /// Provider errors are logged and swallowed, and the tokens are cleared in every case. The
        /// refresh-failure latch is left as it is.
        /// </summary>
        public async Task Logout()
        {
            try
            {
                var mobileConfig = await GetMobileConfig();
                var oidcClient = GetOidcClient(mobileConfig);
                var idToken = _secureRepository.Get<OpenIdToken>(IdTokenCacheKey);

                await oidcClient.LogoutAsync(new LogoutRequest
                {
                    IdTokenHint = idToken?.Value
                });

            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            finally
            {
                ClearTokensFromCache();
            }
        }
    }

    /// <summary>
    /// Immutable token wrapper whose value is never null.
    /// </summary>
    public class OpenIdToken
    {
        public string Value { get; }

        public OpenIdToken(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }
    }

    public class OpenIdAccessToken : OpenIdToken
    {
        /// <summary>
        /// Absolute expiry instant, compared against the provider's current time.
        /// </summary>
        public DateTimeOffset ExpiresOn { get; }

        public OpenIdAccessToken(string value, DateTimeOffset expiresOn) : base(value)
        {
            ExpiresOn = expiresOn;
        }
    }
}
