/*
 * Turns the outcome of a login attempt into what the user sees next. Failures show an alert. An
 * error while pinned keys are in use also forces a logout, and an expired password opens a page on
 * the server in the browser. Success registers the device for push notifications, refreshes forms
 * and data when an update is required, and then either closes the re-authentication modal or
 * replaces the root with the main page. The static App.IsReAuthenticating flag, set outside this
 * file, chooses between the in-place refresh path and the full setup path.
 */
using System;
using System.Threading.Tasks;
using Roam.View.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using INavigationService = Roam.Services.INavigationService;

namespace Roam.Services.Authentication
{
    public class AuthenticationResultHandler : IAuthenticationResultHandler
    {
        private readonly INavigationService _navigationService;
        private readonly IFormDataService _formDataService;
        private readonly IPushNotificationRegistrationService _pushNotificationRegistrationService;
        private readonly IPinnedKeysService _pinnedKeysService;
        private readonly ISettingsService _settingsService;

        public AuthenticationResultHandler(INavigationService navigationService, IFormDataService formDataService, IPushNotificationRegistrationService pushNotificationRegistrationService, IPinnedKeysService pinnedKeysService, ISettingsService settingsService)
        {
            _navigationService = navigationService;
            _formDataService = formDataService;
            _pushNotificationRegistrationService = pushNotificationRegistrationService;
            _pinnedKeysService = pinnedKeysService;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Returns true only for Ok, so callers can tell whether to leave the login screen. Every
        /// other listed status runs its side effect and falls through to return false. A value
        /// outside the listed cases throws ArgumentOutOfRangeException.
        /// </summary>
        public async Task<bool> Handle(AuthenticationStatus authenticationStatus)
        {
            switch (authenticationStatus)
            {
                case AuthenticationStatus.Unauthorized:
                    await _navigationService.DisplayAlert(AppResources.Info, AppResources.AuthenticationFailed, AppResources.OK);
                    break;

                case AuthenticationStatus.Locked:
                    await _navigationService.DisplayAlert(AppResources.Info, AppResources.MaxLoginAttemptsReached, AppResources.OK);
                    break;

                case AuthenticationStatus.Ok:
                    await HandleSuccessfulLogin();
                    return true;

                case AuthenticationStatus.Error:
                    await _navigationService.DisplayAlert(AppResources.Info, AppResources.LoginError, AppResources.OK);
                    // The forced logout is queued on the main thread rather than awaited, so
                    // Handle returns false without waiting for the logout to finish.
                    if (_pinnedKeysService.UsingPinnedKeys())
                    {
                        Device.BeginInvokeOnMainThread(async () => 
                            {
                                await _navigationService.ForceLogout();
                            });
                    }
                    break;

                case AuthenticationStatus.Cancelled:
                    await _navigationService.DisplayAlert(AppResources.Info, AppResources.LoginCancelled, AppResources.OK);
                    break;

                case AuthenticationStatus.ExpiredPassword:
                    // Only UWP gets the extra sourceUWP query parameter. The path begins with a
                    // slash and is concatenated as-is onto GetServerAddress().
                    var tokenRedirectUrl = Device.RuntimePlatform == "UWP" ? "/passwordExpired?redirectToRoam=true&sourceUWP=true" : "/passwordExpired?redirectToRoam=true";
                    await Browser.OpenAsync(_settingsService.GetServerAddress() + tokenRedirectUrl);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(authenticationStatus), authenticationStatus, null);
            }

            return false;
        }

        /// <summary>
        /// Runs in a fixed order: device registration, then the optional data update, then
        /// navigation, and finally clearing the re-authentication flag.
        /// </summary>
        private async Task HandleSuccessfulLogin()
        {
            await _pushNotificationRegistrationService.RegisterDevice();

            if (_formDataService.UpdateIsRequired())
            {
                // When re-authenticating, the refresh runs through the current App instance while
                // the existing pages stay up. On a first login a busy page replaces the root
                // before the update, so progress is visible while it runs.
                if (App.IsReAuthenticating)
                {
                    // wipe/refresh data and continue
                    await (Xamarin.Forms.Application.Current as App).CheckForDataUpdates();
                    Serilog.Log.Information("Authorization error successfully processed");
                }
                else
                {
                    var appBusyPage = new AppBusyPage(AppResources.SetupSystemPleaseWait);
                    await _navigationService.ReplaceRoot(appBusyPage, false);
                    // A failed update is logged and reported in an alert but does not end the
                    // login, so the navigation below still happens.
                    try
                    {
                        await _formDataService.RunUpdateFormsAndData(false);
                    }
                    catch (Exception exception)
                    {
                        Serilog.Log.Error(exception, exception.Message);
                        await _navigationService.DisplayAlert(AppResources.Info, AppResources.UpdateDataFailure, AppResources.OK);
                    }
                }
            }

            // Re-authentication is shown as a modal over the existing pages, so it is popped. A
            // first login instead replaces the whole root with MainPage.
            if (App.IsReAuthenticating)
            {
                await _navigationService.PopModalAsync(true);
            }
            else
            {
                await _navigationService.ReplaceRoot<MainPage>(false);
            }

            // Cleared only after navigation, so both checks above read the same value.
            App.IsReAuthenticating = false;
        }
    }
}
