/*
 * Acts as the application root: it builds the dependency container, runs data migrations, sets up
 * logging and culture, and then picks the first page from the login state, pending launch links
 * and app configuration. Startup, resume, sleep and connectivity-change events all drive one
 * shared sequence of steps: check connectivity, refresh server configuration, update profile and
 * form data, then start a background upload. The `_isRunning` flag decides whether an incoming
 * link or push notification is handled now or stored for the next start or resume. Services are
 * resolved lazily from the static container, so nothing may read them before `Initialise` has set
 * `IocContainer`.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using PanCardView;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Permissions;
using Refit;
using Roam.Data;
using Roam.Features;
using Roam.Infrastructure;
using Roam.Infrastructure.Migrations;
using Roam.RestApi;
using Roam.Security;
using Roam.Services;
using Roam.Services.Authentication;
using Roam.Utils;
using Roam.View;
using Roam.View.Navigation;
using Roam.View.Pages;
using Roam.View.Pages.Login;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace Roam
{
    public class App : Application
    {
        /// <summary>
        /// Redirect URIs that the OIDC sign-in flow can return to: a custom-scheme form, a
        /// single-slash reverse-domain form and a double-slash reverse-domain form.
        /// </summary>
        public const string OidcRedirectUrl = "alvovex-roam-auth://oidc-callback";
        public const string OidcRedirectUrlGoogle = "com.solneno.torbetec.roam5:/oidc-callback";
        public const string OidcDefaultRedirectUrl = "com.solneno.torbetec.roam5://oidc-callback";

        /// <summary>
        /// Pending launch query string. It is set by `HandleQueryString` and cleared by
        /// `CheckPendingQueryString` before use, so each link is processed at most once.
        /// </summary>
        private string _queryString;
        /// <summary>
        /// True after `OnStart` or `OnResume` has finished and false after `OnSleep`. While it is
        /// false, links and notifications are only stored.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Static, so a second `App` instance skips container setup, migrations and logging setup
        /// but still sets its own `MainPage`.
        /// </summary>
        private static bool _isInitialised = false;

        public static Autofac.IContainer IocContainer;
        public static Notifications.ExtraNotificationData PendingNotificationData;

        /// <summary>
        /// Each `Lazy` wraps a deferred container lookup, so these static initialisers can run
        /// before `IocContainer` exists, but `.Value` must not be read until `Initialise` has run.
        /// </summary>
        private static readonly Lazy<IRepository> _db = GetService<IRepository>();
        private static Lazy<IGeolocator> _geoLocator = GetService<IGeolocator>();
        private static Lazy<IRestApiProvider> _restApiProvider = GetService<IRestApiProvider>();
        private static Lazy<IProfileDataService> _profileDataService = GetService<IProfileDataService>();
        private static Lazy<IPushNotificationRegistrationService> _pushNotificationRegistrationService =
            GetService<IPushNotificationRegistrationService>();
        private static Lazy<IKeepAliveService> _keepAliveService = GetService<IKeepAliveService>();
        private static Lazy<IDeviceUtils> _deviceUtils = GetService<IDeviceUtils>();
        /// <summary>
        /// Initial count of one: at most one background upload runs at a time, and a competing call
        /// is turned away rather than queued.
        /// </summary>
        private static readonly SemaphoreSlim BackgroundUploadSemaphore = new SemaphoreSlim(1);

        public static async Task<bool> ConnectivityOn()
        {
            // With no server URL stored yet, the result is just the device's network state,
            // because there is no host to probe.
            string webAppServerRestUrl = App.DB.GetServerRestUrl();
            bool currentlyConnected = CrossConnectivity.Current.IsConnected;

            if (string.IsNullOrEmpty(webAppServerRestUrl) || !currentlyConnected)
                return currentlyConnected;

            var serverUri = new Uri(webAppServerRestUrl);

            // With a URL stored, the device must also reach the server host within 5 seconds, so a
            // captive or dead network counts as offline.
            return await CrossConnectivity.Current.IsRemoteReachable(serverUri, TimeSpan.FromMilliseconds(5000));
        }

        /// <summary>
        /// Checks if the device has network connectivity to the current backend.
        /// In some cases this can take a while for the network to come online, so we can set a retry connectivity length in 
        /// app configs and poll to check for network connectivity up to that specified length in seconds.    
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectivityOnWithRetry()
        {
            bool connected = await ConnectivityOn();

            if (!connected)
            {
                // The configured value is in seconds; zero or a negative value disables polling,
                // and the first failed check is returned as is.
                int retryConnectivityLength = _db.Value.GetRetryConnectivityLength();

                if (retryConnectivityLength > 0)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    int attempts = 1;
                    
                    // Example: with a retry length of 3, checks repeat about once a second until
                    // roughly 3 s have elapsed. A single slow probe can take up to 5 s, so the
                    // total wait can exceed the configured length.
                    while (!connected && sw.ElapsedMilliseconds < retryConnectivityLength * 1000)
                    {
                        connected = await ConnectivityOn();
                        Log.Information($"Re-checking for connectivity:\n\tAttempts={attempts}" +
                            $"\n\tConnectivityOn={connected}");
                        attempts++;
                        if(!connected)
                            await Task.Delay(1000);
                    }
                }
            }
            return connected;
        }

        public static string InstallationId { get; private set; }
        
        readonly Lazy<IAuthenticationService> _authenticationService = GetService<IAuthenticationService>();
        readonly Lazy<IAuthenticationResponseService> _authenticationResponseService = GetService<IAuthenticationResponseService>();
        readonly Lazy<INavigationService> _navigationService = GetService<INavigationService>();
        readonly Lazy<ISettingsService> _settingsService = GetService<ISettingsService>();
        readonly Lazy<IAuthenticationResultHandler> _authenticationResultHandler = GetService<IAuthenticationResultHandler>();
        readonly Lazy<IRecordUploadService> _recordUploadService = GetService<IRecordUploadService>();
        readonly Lazy<IMobileConfigService> _mobileConfigService = GetService<IMobileConfigService>();

        /// <summary>
        /// Initialisation must come first, because resolving `AppBusyPage` needs the container. The
        /// busy page stays shown until `OnStart` replaces the root.
        /// </summary>
        public App(ILogger deviceLogger)
        {
            Initialise(deviceLogger);

            MainPage = new CustomNavigationPage(IocContainer.Resolve<AppBusyPage>());
        }

        private static void Initialise(ILogger deviceLogger)
        {
            // Initialisation is one-time per process; later calls return at once.
            if (_isInitialised)
                return;

            //Setup the ioc container used throughout the system
            IocContainer = IocConfig.Configure();

            //Run any data migrations to update the schema and migrate existing data
            IocContainer.Resolve<IDbMigrator>().Migrate();

            //XML deserialization methods aggressively trim the assembly by removing usages that are not used in our code directly (ex. we never use DateTimeKind)
            //This fixes this problem but can be removed if we start checking the DateTimeKind (and will need to be removed for Xamarin.Forms 4
            PreventLinkerFromStrippingLocalizedCalendars();

            ConfigureLogging(deviceLogger);

            ILocalize localize = IocContainer.Resolve<ILocalize>();
            // Region and resource culture come from the platform localisation service, so
            // formatted strings follow the device settings from the first page onward.
            Region = localize.GetCurrentRegionInfo();

            AppResources.Culture = localize.GetCurrentCultureInfo();
            
            InstallationId = DB.GetOrCreateInstallationId();

            Log.Debug("Installation ID : " + InstallationId);

            IocContainer.Resolve<IStyleService>().UpdateStyling();

            // The keep-alive service starts on a thread-pool thread and is not awaited, so startup
            // does not wait for it.
            Task.Run(_keepAliveService.Value.Start);
            
            CrossMedia.Current.Initialize();

            _isInitialised = true;
        }

        /// <summary>
        /// Each calendar is created only so that it stays referenced; the instances are discarded
        /// at once.
        /// </summary>
        private static void PreventLinkerFromStrippingLocalizedCalendars()
        {
            new ChineseLunisolarCalendar();
            new GregorianCalendar();
            new HebrewCalendar();
            new HijriCalendar();
            new JapaneseCalendar();
            new JapaneseLunisolarCalendar();
            new JulianCalendar();
            new KoreanCalendar();
            new KoreanLunisolarCalendar();
            new PersianCalendar();
            new TaiwanCalendar();
            new TaiwanLunisolarCalendar();
            new ThaiBuddhistCalendar();
            new UmAlQuraCalendar();
        }

        public async Task HandleQueryString(string queryString)
        {
            // Blank input is ignored, so it cannot clear a link that is already pending.
            if (queryString.IsNullOrWhiteSpace())
                return;

            _queryString = queryString;

            // When the app is not running, the link stays in `_queryString` until `OnStart` or
            // `OnResume` calls `CheckPendingQueryString`.
            if (_isRunning)
            {
                await CheckPendingQueryString();
            }
        }

        public async Task HandleOpenPushNotification(Notifications.ExtraNotificationData data)
        {
            Log.Debug($"HandleOpenPushNotification(): RecordId = {data?.RecordId}, FormId = {data?.FormId}, IsOfflineValidationError = {data?.IsOfflineValidationError}");
            // The data is kept in a public static field whether or not it is acted on now. When
            // the app is in the background, `OnResume` calls `CheckPendingNotification` for
            // signed-in users.
            PendingNotificationData = data;

            if (_isRunning)
            {
                await CheckPendingNotification();
            }
        }
        
        private async Task CheckPendingNotification()
        {
            // Does nothing unless the current root is a `MainPage`, for example while a login or
            // busy page is shown.
            if (MainPage is MainPage mainPage)
            {
                await mainPage.CheckPendingNotification();
            }
        }
        
        private async Task CheckPendingQueryString()
        {
            LoginType loginType = _authenticationService.Value.GetLoginType();

            // Links are acted on only while nobody is signed in. For a signed-in user the link
            // stays stored and is not cleared.
            if (_queryString.HasValue() && loginType == LoginType.Anonymous)
            {
                string query = _queryString;
                // The field is cleared before any await, so re-entrant calls during navigation do
                // not process the same link twice.
                _queryString = null;

                if (query.EndsWith("openLogin=true"))
                {
                    if ("iOS" == Device.RuntimePlatform)
                    {
                        const double versionToCheckIfOpenInSafari = 12.5;
                        // The version string is cut to major.minor before parsing. For example,
                        // "12.4.1" becomes 12.4, which is at most 12.5, so the browser is closed;
                        // "13.0" gives 13.0 and the browser is left open. If parsing fails,
                        // nothing is closed.
                        var parsedDeviceVersion = double.TryParse(string.Join(".", DeviceInfo.VersionString.Split('.').Take(2)), NumberStyles.Float, CultureInfo.InvariantCulture, out var currentVersion);
                        if (parsedDeviceVersion && currentVersion <= versionToCheckIfOpenInSafari)
                        {
                            await DependencyService.Resolve<IPlatformBrowserService>().CloseBrowser();
                        }
                    }
                    await _navigationService.Value.ReplaceRoot<LoginPage>(true);
                }
                else
                {
                    // The busy page is shown while the link's credentials are applied and the
                    // server is contacted.
                    await SetMainPage<AppBusyPage>();
                    await LoginWithQueryString(query);
                }
            }
        }

        private static void ConfigureLogging(ILogger deviceLogger)
        {
            // The overall minimum is Debug, so the device logger, although opened at Verbose,
            // receives Debug and above; the operation sink receives Information and above.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(Serilog.Events.LogEventLevel.Debug)
                .WriteTo.Logger(deviceLogger, Serilog.Events.LogEventLevel.Verbose)
                .WriteTo.RoamOperationSink(Serilog.Events.LogEventLevel.Information)
                .CreateLogger();
        }

        private async Task CheckJailbroken()
        {
            // The repository setting can turn the check off. When it is on and the device reports
            // jailbroken, the user sees an alert and the process is then killed.
            if (!_db.Value.SkipJailbreakCheck() && _deviceUtils.Value.IsJailBroken)
            {
                await _navigationService.Value.DisplayAlert(AppResources.Info, AppResources.ShutDownJailbroken, AppResources.OK);
                var currentProcess = Process.GetCurrentProcess();
                //On Android, this on it's own will kill the currently running process and the same app will be spun up again.
                currentProcess.Kill();
            }
        }

        /// <summary>
        /// Order matters: the jailbreak check comes first, pinned keys are loaded before any server
        /// call, and server configuration is refreshed before profile data. The connectivity
        /// handler is attached before the first page is chosen. `_isRunning` is set in `finally`,
        /// so links and notifications are handled directly even after a failed start.
        /// </summary>
        protected async override void OnStart()
        {
            try
            {
                await CheckJailbroken();
                //Load up pinned keys, fail & logout if something goes wrong
                await _settingsService.Value.InitializePinnedKeys();

                bool hasBeenMoreThanMaxPinAge = await CheckPinnedCertificates();
                if (hasBeenMoreThanMaxPinAge)
                {
                    Log.Information($"Pinned certificate keys have expired, re-requesting pins");

                    // Expired pins trigger a configuration fetch, which is the step that requests
                    // new pins.
                    await CheckWebAppVersion();
                }

                //Check whether the current user's details have changed (ie email address)
                if (await ConnectivityOn() && DB.CheckExpiredPassword()
                    && _authenticationService.Value.GetLoginType() != LoginType.Anonymous)
                {
                    await _profileDataService.Value.UpdateProfileData();
                }

                // Runs before any background upload can start in this process.
                ResetUploadingRecords();
				
                CrossConnectivity.Current.ConnectivityChanged += OnConnectivityChanged;

                await HandleQueryStringLogin();
            }
            catch (ApiException e)
            {
                // An API error during startup is handed to the authentication response service,
                // and no other root page is set here.
                await _authenticationResponseService.Value.ProcessAndHandleAuthenticationError(e);
                return;
            }
            catch (Exception e)
            {
                if (e.IsPinningFailureException())
                {
                    await ForceLogout();

                    return;
                }
                else if (e.IsUnauthorizedException())
                {
                    e.HandleUnauthorizedException();
                    return;
                }
                
                Log.Debug(e, "Error while resolving root page.");
                // Any other startup failure falls back to the welcome page.
                await SetMainPage<WelcomePage>();
            }
            finally
            {
                _isRunning = true;
            }
        }

        /// <returns>Whether the pinned keys are older than the amount specified in app config</returns>
        private async Task<bool> CheckPinnedCertificates()
        {
            var hasConnectivity = await ConnectivityOn();
            // When offline, the pins are reported as not expired, so no refresh is tried.
            if (!hasConnectivity)
                return false;

            bool maxPinAgeReached = _settingsService.Value.PinnedCertificatesMaxAgeReached();
            return maxPinAgeReached;
        }

        public async Task ForceLogout()
        {
            await _navigationService.Value.ForceLogout();
        }
        
        private async Task HandleQueryStringLogin()
        {
            LoginType loginType = _authenticationService.Value.GetLoginType();
            
            // Page choice for an anonymous user: a pending link takes priority; otherwise, with an
            // app-config server, the server page is shown if changing the server is allowed and
            // the login page if it is not; with no stored server, the welcome page; with a stored
            // server, the welcome page with the server page pushed on top.
            if (_queryString.HasValue() && loginType == LoginType.Anonymous)
            {
                await CheckPendingQueryString();
            }
            else if (loginType == LoginType.Anonymous)
            {
                if (_settingsService.Value.HasAppConfigServerAddress())
                {
                    //This portion of code is mostly for when setting up a white-labelled tenant
                    //We have an appName whitelabel and we want to hide the server address view.
                    //We also allow for enhanced security through not allowing the end user to change the server in the event the device fell into the
                    //wrong hands.
                    if (_settingsService.Value.AllowChangeServer())
                    {
                        await SetMainPage<ServerAddressPage>();
                    }
                    else
                    {
                        await SetMainPage<LoginPage>();
                    }
                }
                else if (string.IsNullOrEmpty(_settingsService.Value.GetServerAddress()))
                {
                    await SetMainPage<WelcomePage>();
                }
                else
                {
                    await SetMainPage<WelcomePage>();
                    await _navigationService.Value.PushPageAsync<ServerAddressPage>();
                }
            }
            else
            {
                try
                {
                    // For a signed-in user, configuration and data updates finish before
                    // `MainPage` becomes root, and the upload starts last.
                    await CheckWebAppVersion();
                    await CheckForDataUpdates();
                    await SetMainPage<MainPage>();
                    
                    // The returned task is not awaited, so startup does not wait for uploads.
                    StartBackgroundUpload();
                }
                catch (ApiException e)
                {
                    await _authenticationResponseService.Value.ProcessAndHandleAuthenticationError(e);
                }
                catch (Exception e)
                {
                    // In this branch, errors other than pinning failures are only logged; the user
                    // stays on whatever root was set before the failure.
                    Log.Error(e, e.Message);
                    if (e.IsPinningFailureException())
                    {
                        await ForceLogout();
                    }
                }
            }
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            // From now on, incoming links and notifications are only stored.
            _isRunning = false;
        }

        private void ResetUploadingRecords()
        {
            _db.Value.ResetUploadingRecords();
        }

        private async Task LoginWithQueryString(string queryString)
        {
            try
            {
                UrlAndCredentials appSettings = UrlAndCredentials.FromQueryString(queryString);

                var username = appSettings.Username;
                var password = appSettings.Password;

                // The server address is stored first, where app config allows changing it, so that
                // the configuration fetch and the login go to the server named in the link.
                if (!_settingsService.Value.HasAppConfigServerAddress() || _settingsService.Value.AllowChangeServer())
                {
                    _settingsService.Value.SetServerAddress(appSettings.Url);
                }
                await CheckWebAppVersion();

                // Partial credentials fall back to manual login: with no username, a blank login
                // page; with a username but no password, a login page pre-filled with that
                // username. Both are pushed on top of the welcome page.
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                {
                    if (string.IsNullOrWhiteSpace(username))
                    {
                        await SetMainPage<WelcomePage>();
                        await _navigationService.Value.PushPageAsync<LoginPage>();
                    }
                    else
                    {
                        await SetMainPage<WelcomePage>();
                        await _navigationService.Value.PushAsync<LoginPageModel>( model => model.Initialise(username), null, true);
                    }
                    return;
                }

                var status = await _authenticationService.Value.LoginWithBasicAuthentication(username, password);
                // The result handler decides what success means and where to navigate; on failure,
                // only the welcome page is set here.
                var success = await _authenticationResultHandler.Value.Handle(status);
                if (!success)
                {
                    await SetMainPage<WelcomePage>();
                }
            }
            catch (ValidationException e)
            {
                // A validation error shows its own message to the user before falling back to the
                // welcome page.
                await _navigationService.Value.DisplayAlert(AppResources.Info, e.Message, AppResources.OK);
                await SetMainPage<WelcomePage>();
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Failed to login using query string");
                await SetMainPage<WelcomePage>();
            }
        }

        private async Task SetMainPage<TPage>() where TPage : Page
        {
            // Replaces the navigation root instead of pushing, so the back stack is cleared; this
            // path passes `false`, whereas the `openLogin` link passes `true`.
            await _navigationService.Value.ReplaceRoot<TPage>(false);
        }

        protected override async void OnResume()
        {
            // The check runs before `base.OnResume`, so a jailbroken device is shut down before
            // resume handling goes on.
            await CheckJailbroken();
            base.OnResume();

            if (_authenticationService.Value.GetLoginType() != LoginType.Anonymous)
            {
                try
                {
                    //Check whether the current user's details have changed (ie email address)
                    if (await ConnectivityOn() && DB.CheckExpiredPassword())
                    {
                        await _profileDataService.Value.UpdateProfileData();
                    }

                    //Re-set HttpClient to ensure latest authentication
                    _restApiProvider.Value.ResetHttpClient();

                    await CheckForDataUpdates();
                    await CheckPendingNotification();
                    
                    // Uploads start after pending notifications are handled and are not awaited.
                    StartBackgroundUpload();
                }
                catch (ApiException e)
                {
                    await _authenticationResponseService.Value.ProcessAndHandleAuthenticationError(e);
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    if (e.IsPinningFailureException())
                    {
                        await ForceLogout();
                    }
                    else if (e.IsUnauthorizedException())
                    {
                         e.HandleUnauthorizedException();
                    }
                }
            }
            else
            {
                // Anonymous resume only processes a stored link; exceptions from it are not caught
                // by the handlers above.
                await CheckPendingQueryString();
            }

            // Set only after all resume work finishes, so links arriving meanwhile are stored, not
            // handled twice.
            _isRunning = true;
        }

        private async Task CheckWebAppVersion()
        {
            // When offline, the stored configuration is kept and the fetch is skipped.
            if (!await ConnectivityOn())
                return;
            
            await ExceptionHandler.Run(async () =>
            {
                await _mobileConfigService.Value.GetConfiguration(DB.GetServerRestUrl());
            });
        }

        public async Task CheckForDataUpdates()
        {
            IFormDataService formDataService = IocContainer.Resolve<IFormDataService>();

            // Unlike the other checks, this one waits for the configured retry length, because a
            // required update should not be skipped just because the network is slow to come up.
            bool isConnected = await ConnectivityOnWithRetry();

            // Skips when offline, while an update prompt is already open, or when no update is
            // required. The log line is written only when an update was needed but skipped.
            if (!isConnected || _isPromptingToUpdate || !formDataService.UpdateIsRequired())
            {
                if (formDataService.UpdateIsRequired())
                {
                    Log.Information(
                        "Skipping delta download although update required:\n\t" +
                        $"ConnectivityOn={isConnected}\n\t" +
                        $"Prompt={_isPromptingToUpdate}\n\t"
                    );
                }
                return;
            }

            // When the allowed days without a data update have passed, a full forms-and-data
            // update is offered. Otherwise a delta update runs at once if the feature is enabled,
            // or only after the user agrees if it is disabled.
            if (formDataService.IsDaysWithoutDataUpdateExpired())
            {
                await PromptAndRunFullUpdate(formDataService);
            }
            else
            {
                bool shouldDeltaDownload = Feature.IsEnabled<DeltaDownloadFeature>();
                
                if (!shouldDeltaDownload)
                {
                    //Delta download is disabled, prompt user.
                    shouldDeltaDownload = await PromptToUpdate();
                }

                if (shouldDeltaDownload)
                {
                    // The background variant reports failures through `DataUpdateExceptionHandler`
                    // rather than throwing here.
                    await RunUpdate(() => formDataService.RunUpdateFormsAndDataInBackground(DataUpdateExceptionHandler),
                        AppResources.PleaseWaitWhilstUpdate);
                }
            }
        }

        private async Task RunUpdate(Func<Task> updateFunction, string pleaseWaitMessage)
        {
            // The navigation service shows a progress screen with the given message while the
            // update delegate runs.
            await _navigationService.Value.ShowProgressScreen(AppResources.Info, pleaseWaitMessage, updateFunction);
        }

        /// <summary>
        /// After the generic failure alert, a pinning failure also forces logout and an
        /// unauthorized error goes to its shared handler.
        /// </summary>
        private async Task DataUpdateExceptionHandler(Exception ex)
        {
            Log.Error(ex, AppResources.UpdateDataFailure);
            await _navigationService.Value.DisplayAlert(AppResources.Info, AppResources.UpdateDataFailure, AppResources.OK);
         
            if (ex.IsPinningFailureException())
            {
                await ForceLogout();
            }
            else if (ex.IsUnauthorizedException())
            {
                ex.HandleUnauthorizedException();
            }
        }

        private async Task PromptAndRunFullUpdate(IFormDataService formDataService)
        {
            // The setting may be null; `string.Format` then renders that placeholder as empty
            // text.
            int? numMaxDays = DB.GetMaxDaysWithoutDeltaDownload();
            
            // The wording depends on whether the form-update period has also expired; both texts
            // receive the same day count.
            var question = string.Format(formDataService.IsDaysWithoutFormUpdateExpired()
                ? AppResources.InactiveLoginDownloadFormsAndDataQuestion
                : AppResources.DataExpiredDownloadFormsAndDataQuestion, numMaxDays);

            if (await PromptToUpdate(question, AppResources.Later, AppResources.OK))
            {
                // A full update runs only if the user accepts, and it is passed `true`. Declining
                // leaves the data as it is until the next check.
                await RunUpdate(() => formDataService.RunUpdateFormsAndData(true),
                    AppResources.SetupSystemPleaseWait);
            }
        }

        private async Task<bool> PromptToUpdate()
        {
            return await PromptToUpdate(AppResources.DownloadFormsAndDataQuestion, AppResources.No, AppResources.Yes);
        }

        private async Task<bool> PromptToUpdate(string questionText, string cancelButtonLabel, string okButtonLabel)
        {
            // The flag stays set while the dialog is open, so a `CheckForDataUpdates` call from a
            // resume or start in that time returns early instead of stacking a second prompt.
            _isPromptingToUpdate = true;

            // The OK label is passed before the cancel label, and the dialog's result is returned
            // unchanged.
            bool ok = await _navigationService.Value
                .DisplayAlert(AppResources.DownloadFormsAndData, questionText, okButtonLabel, cancelButtonLabel);

            _isPromptingToUpdate = false;

            return ok;
        }

        private static Lazy<TService> GetService<TService>()
        {
            // The container is looked up when `.Value` is first read, not when the field is
            // created, and the result is then cached by `Lazy`.
            return new Lazy<TService>(() => IocContainer.Resolve<TService>());
        }

		/// <summary>
		/// Shared between the two `PromptToUpdate` overloads and `CheckForDataUpdates`.
		/// </summary>
		bool _isPromptingToUpdate;

		#region Static Setup

        public static volatile bool IsReAuthenticating = false;

        public static IRepository DB => _db.Value;

        /// <summary>
        /// Set once in `Initialise` from the platform localisation service.
        /// </summary>
        public static RegionInfo Region { get; private set; }
        public static IGeolocator GeoLocator => _geoLocator.Value;

        /// <summary>
        /// Both conditions must hold: the device has location hardware or a provider, and location
        /// is switched on.
        /// </summary>
        public static bool GeoLocationAvailable() =>
            GeoLocator.IsGeolocationAvailable && GeoLocator.IsGeolocationEnabled;
        
        #endregion

        /// <summary>
        /// Attached in `OnStart`. It reacts only when the server is reachable, so connectivity loss
        /// events do nothing.
        /// </summary>
        private async void OnConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            if (!await App.ConnectivityOn()) return;

            //Re-set HttpClient to ensure latest authentication
            _restApiProvider.Value.ResetHttpClient();

            // The push token is synced before uploads start, after the HTTP client has been
            // rebuilt.
            await _pushNotificationRegistrationService.Value.SyncTokenToServerIfRequired();

            StartBackgroundUpload();
        }

        private async Task StartBackgroundUpload()
        {
            // Uploads need a reachable server and a signed-in user; either missing makes this a
            // no-op.
            if (!await App.ConnectivityOn())
                return;

            if (_authenticationService.Value.GetLoginType() == LoginType.Anonymous)
                return;

            //Only allow a single thread to attempt to upload records, and we will queue any updates that come in while
            //uploads are being performed so that we can pick up any recent changes.
            if (!BackgroundUploadSemaphore.Wait(0))
                return;

            try
            {
                await _recordUploadService.Value.UploadAllOutstandingRecords(CancellationToken.None);
            }
            catch (AggregateException aggregateException)
            {
                // Each inner exception is checked separately: a pinning failure forces logout
                // (once per matching exception), and cancellations are not logged.
                foreach (var innerEx in aggregateException.InnerExceptions)
                {
                    if (innerEx.IsPinningFailureException())
                    {
                        await ForceLogout();
                    }
                    if (!(innerEx is TaskCanceledException))
                    {
                        Log.Error(innerEx, innerEx.Message);
                    }
                }
            }
            finally
            {
                // Released in `finally`, so a failed upload does not block later uploads.
                BackgroundUploadSemaphore.Release();
            }
        }
    }
}
