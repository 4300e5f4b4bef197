/*
 * Builds the side menu of the app's master-detail shell and runs the actions behind each entry.
 * The constructor stores the injected services, styles the page and builds the layout. Menu items
 * either push a modal page, start a full forms and data update, or log out. Logging out and
 * changing the server follow the same path: confirm, swap the root to a busy page, stop any
 * background delta update, then deregister and log out before picking the next root page. Whether
 * the Change Server entry appears, and which page follows logout, both depend on the same two
 * settings checks.
 */
using System;
using System.Threading.Tasks;
using Roam.Effects;
using Roam.Font;
using Roam.Services;
using Roam.Services.Authentication;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.About;
using Roam.View.Pages.Login;
using Roam.View.Pages.MyHistory;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    public class MenuPage : ContentPage
    {
        private readonly INavigationService _navigationService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IFormDataService _formDataService;
        private readonly IPushNotificationRegistrationService _pushNotificationRegistrationService;
        private readonly ISettingsService _settingsService;

        public MenuPage(INavigationService navigationService,
            IAuthenticationService authenticationService,
            IFormDataService formDataService,
            IPushNotificationRegistrationService pushNotificationRegistrationService,
            ISettingsService settingsService)
        {
            _navigationService = navigationService;
            _authenticationService = authenticationService;
            _formDataService = formDataService;
            _pushNotificationRegistrationService = pushNotificationRegistrationService;
            _settingsService = settingsService;
            // Bindings on this page and its children resolve against the page itself.
            BindingContext = this;

            Title = "Menu";
            IconImageSource = (ImageSource)"hamburger.png";
            // UWP gets 45 units of bottom padding and every other platform gets 0, under a fixed
            // top padding of 65.
            var bottomPadding = Device.RuntimePlatform == "UWP" ? 45 : 0;
            Padding = new Thickness(0, 65, 0, bottomPadding);
            BackgroundColor = Styles.Menu.BackgroundColor;

            InitializeLayout();
        }

        private void InitializeLayout()
        {
            var stackLayout = new StackLayout();
            stackLayout.Children.Add(new Controls.MenuItem(AppResources.MyHistory, "\ue906",
                () => ShowPage<UploadHistoryPage>()));
            stackLayout.Children.Add(new Controls.MenuItem(AppResources.SystemLogs, "\ue907",
                () => ShowPage<SystemLogsPage>()));
            stackLayout.Children.Add(new Controls.MenuItem(AppResources.UpdateData, "\ue90c", () => RunFullUpdateFormsAndData()));

            // Shown when no app-config server address is set, or when one is set and changing it
            // is allowed. A locked server address hides the entry.
            if (!_settingsService.HasAppConfigServerAddress() || (_settingsService.HasAppConfigServerAddress() && _settingsService.AllowChangeServer()))
            {
                stackLayout.Children.Add(new Controls.MenuItem(AppResources.ChangeServer, "\ue908", () => PromptToChangeServer()));
            }

            stackLayout.Children.Add(new Controls.MenuItem(AppResources.Logout, "\ue90b", () => PromptToLogout()));
            stackLayout.Children.Add(new Controls.MenuItem(AppResources.AboutPageTitle, "\ue919", () => ShowPage<AboutPage>()));
            stackLayout.Children.Add(PrivacyPolicyLink());
            var grid = new Grid();
            grid.Children.Add(stackLayout);

            Content = grid;
        }

        /// <summary>
        /// Wraps the underlined link in an outer view that fills and expands, so the link's End
        /// vertical option pins it to the bottom of the menu's stack.
        /// </summary>
        private ContentView PrivacyPolicyLink()
        {
            var textColor = Styles.Menu.TextColor;

            var link = new ContentView
            {
                Padding = new Thickness(20, 20),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Content = new Label
                {
                    Text = AppResources.PrivacyPolicyLink,
                    FontSize = 14,
                    TextColor = textColor,
                    Effects =
                    {
                        new UnderlineLabelEffect()
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new DebouncedCommand(async tcs =>
                        {
                            await OpenPrivacyPolicy();
                            // Marks the debounced command's task as finished once the browser call
                            // returns.
                            tcs.SetResult(true);
                        })
                    }
                }
            };

            return new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = link
            };
        }

        private static async Task OpenPrivacyPolicy()
        {
            await Browser.OpenAsync("https://www.policy-vendor.example/privacy-policy");
        }

        /// <summary>
        /// Returns without doing anything if the user declines the confirmation. Otherwise the busy
        /// page replaces the root before the slower logout work starts.
        /// </summary>
        private async Task PromptToLogout()
        {
            if (!await ConfirmLogout())
                return;

            await _navigationService.ReplaceRoot<AppBusyPage>(false);
            await CancelBackgroundDeltaUpdateAndPerformTask(PerformLogOut);
        }

        private async Task PerformLogOut()
        {
            await DeregisterDeviceAndLogout();
            // Mirrors the menu rule at the Change Server entry. With a locked app-config server,
            // the user goes straight to the login page. In every other case the user goes to the
            // welcome page.
            if (_settingsService.HasAppConfigServerAddress() && !_settingsService.AllowChangeServer())
            {
                await _navigationService.ReplaceRoot<LoginPage>(false);
            }
            else
            {
                await _navigationService.ReplaceRoot<WelcomePage>(false);
            }
        }

        /// <summary>
        /// If a background delta update is running, the callback is handed to the cancellation
        /// request instead of being awaited here, so this method returns without waiting for it.
        /// Otherwise the callback runs and is awaited directly.
        /// </summary>
        private async Task CancelBackgroundDeltaUpdateAndPerformTask(Func<Task> cancellationCallback)
        {
            if (_formDataService.IsBackgroundDeltaDataUpdateRunning())
                _formDataService.CancelBackgroundDeltaDataUpdate(cancellationCallback);
            else
                await cancellationCallback();
        }

        private async Task PromptToChangeServer()
        {
            if (!await ConfirmLogout())
                return;

            await _navigationService.ReplaceRoot<AppBusyPage>(false);
            await CancelBackgroundDeltaUpdateAndPerformTask(PerformChangeServer);
        }

        private async Task PerformChangeServer()
        {
            await DeregisterDeviceAndLogout();
            await _navigationService.ReplaceRoot<WelcomePage>(false);
        }

        /// <summary>
        /// Device deregistration is attempted only when connectivity is on. The logout itself runs
        /// either way.
        /// </summary>
        private async Task DeregisterDeviceAndLogout()
        {
            if (await App.ConnectivityOn())
                await _pushNotificationRegistrationService.DeregisterDevice();

            await _authenticationService.Logout();
        }

        private async Task<bool> ConfirmLogout()
        {
            return await _navigationService.DisplayAlert(AppResources.LogoutConfirmTitle,
                AppResources.LogoutConfirmMessage, AppResources.LogoutConfirmYes, AppResources.LogoutConfirmNo);
        }

        /// <summary>
        /// If a background delta update is running, this shows the progress screen and passes
        /// itself as the cancellation callback, then returns early. That way a later call can take
        /// the normal path below.
        /// </summary>
        private async Task RunFullUpdateFormsAndData()
        {
            if (_formDataService.IsBackgroundDeltaDataUpdateRunning())
            {
                await _navigationService.ShowProgressScreen(AppResources.Info, AppResources.SetupSystemPleaseWait);
                _formDataService.CancelBackgroundDeltaDataUpdate(RunFullUpdateFormsAndData);
                return;
            }
            // The success alert is reached only if the progress-screen work completes. Any
            // exception goes to the second lambda, which shows the failure alert and does not use
            // the exception.
            await ExceptionHandler.Run(async () =>
                {
                    await _navigationService.ShowProgressScreen(AppResources.Info, AppResources.SetupSystemPleaseWait,
                        async () =>
                        {
                            await _formDataService.RunUpdateFormsAndData(true);
                            // Closes the menu once the forms and data update has finished inside
                            // the progress screen.
                            _navigationService.DismissMasterPage();
                        });

                    await _navigationService.DisplayAlert(AppResources.Info, AppResources.UpdateDataSuccess,
                        AppResources.OK);
                },
                async ex =>
                {
                    await _navigationService.DisplayAlert(AppResources.Info, AppResources.UpdateDataFailure,
                        AppResources.OK);
                });
        }

        private async Task ShowPage<TPage>() where TPage : BaseContentPage
        {
            // Opens the page modally with no parameter and with animation, then closes the menu
            // behind it.
            await _navigationService.PushModalPageAsync<TPage>(null, true);
            _navigationService.DismissMasterPage();
        }
    }
}
