/*
 * Turns authentication exceptions into an AuthenticationStatus and, for an expired password, sends
 * the user to the server's password page. ProcessAuthenticationError logs the exception and maps
 * the HTTP status of a Refit ApiException. ProcessAndHandleAuthenticationError builds on that
 * mapping, using the settings service for the server address and the Xamarin.Essentials browser.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Autofac;
using Refit;
using Roam.Data;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.Services.Authentication
{
    public class AuthenticationResponseService : IAuthenticationResponseService
    {
        /// <summary>
        /// No named HttpStatusCode member exists for 423, so it is cast from the number; a const is
        /// needed so it can serve as a switch case label.
        /// </summary>
        private const HttpStatusCode LockedStatusCode = (HttpStatusCode)423;

        private readonly ISettingsService _settingsService;
        private readonly IRepository _repository;

        public AuthenticationResponseService(ISettingsService settingsService, IRepository repository)
        {
            _settingsService = settingsService;
            _repository = repository;
        }
        
        private static readonly Lazy<INavigationService> NavigationService = new Lazy<INavigationService>(() => App.IocContainer.Resolve<INavigationService>());

        public AuthenticationStatus ProcessAuthenticationError(Exception ex)
        {
            Log.Error(ex, ex.Message);
            if (ex is ApiException apiException)
            {
                // Only 401, 423 and 417 are mapped; any other status, or any exception that is not
                // an ApiException, gives Error.
                switch (apiException.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        return AuthenticationStatus.Unauthorized;
                    case LockedStatusCode:
                        return AuthenticationStatus.Locked;
                    case HttpStatusCode.ExpectationFailed:
                        // Only the expired-password case changes stored state: the login type is
                        // reset to NotLoggedIn before the status is returned.
                        _repository.UpdateLoginType(LoginType.NotLoggedIn);
                        return AuthenticationStatus.ExpiredPassword;
                }
            }
            return AuthenticationStatus.Error;
        }

        public async Task<bool> ProcessAndHandleAuthenticationError(Exception ex)
        {
            var status = ProcessAuthenticationError(ex);
            if (AuthenticationStatus.ExpiredPassword.Equals(status))
            {
                // The path begins with a slash and is appended directly to the configured server
                // address; on UWP an extra sourceUWP=true query flag is added.
                string urlCall = $"{(Device.RuntimePlatform == Device.UWP ? "/passwordExpired?redirectToRoam=true&sourceUWP=true" : "/passwordExpired?redirectToRoam=true")}";
                await Browser.OpenAsync(_settingsService.GetServerAddress() + urlCall);
            }
            // The result is false on every path, whatever status was derived.
            return false;
        }
    }
}
