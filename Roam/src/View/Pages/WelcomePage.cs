/*
 * Shows a welcome screen with two ways to set the server address: scanning a QR code or opening a
 * page to type it in. The page is its own binding context, so its two buttons bind by name to the
 * page's command properties. The scan command checks camera permission and then opens ScanPage
 * modally with a callback. That callback saves the scanned text as the server address, closes the
 * scanner, and then opens either the browser or the login page depending on the text.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Plugin.Permissions.Abstractions;
using Roam.Font;
using Roam.Services;
using Roam.Styles;
using Roam.Utils;
using Xamarin.Forms;


namespace Roam.View.Pages
{
    public class WelcomePage : BaseContentPage
    {
        readonly INavigationService _navigationService;
        readonly ISettingsService _settingsService;
        ICommand _scanAddressCommand;
        ICommand _serverAddressCommand;

	    /// <summary>
	    /// The setter skips the change notification when the same command is assigned again.
	    /// </summary>
	    public ICommand ScanAddressCommand
        {
            get => _scanAddressCommand;
            set
            {
                if (Equals(_scanAddressCommand, value))
                    return;
                _scanAddressCommand = value;
                OnPropertyChanged();
            }
        }

	    public ICommand ServerAddressCommand
        {
            get => _serverAddressCommand;
            set
            {
                if (Equals(_serverAddressCommand, value))
                    return;
                _serverAddressCommand = value;
                OnPropertyChanged();
            }
        }

        public WelcomePage(INavigationService navigationService, ISettingsService settingsService)
        {
	        _navigationService = navigationService;
	        _settingsService = settingsService;

	        // Needed before layout because the buttons bind to ScanAddressCommand and
	        // ServerAddressCommand by name against this context.
	        BindingContext = this;
            BackgroundColor = Palette.Common.OffWhite;
	        NavigationPage.SetHasNavigationBar(this, false);

	        // The address is saved before the modal is popped, so the browser branch can read it
	        // back from the settings service.
	        Action<ZXing.Result> scanAddressWorkflow = async zxResult =>
	        {
                _settingsService.SetServerAddress(zxResult.Text);
                await _navigationService.PopModalAsync(animated: true);

		        // A case-sensitive substring check; text containing this marker opens the saved
		        // address in the system browser instead of the login page.
		        if (zxResult.Text.Contains("ixsalix"))
		        {
			        await Xamarin.Essentials.Browser.OpenAsync(settingsService.GetServerAddress(), Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
		        }
		        else { 
			        await _navigationService.PushPageAsync<Login.LoginPage>(null, animated: true); 
		        }
	        };


	        // The handler completes tcs with true after its work; without camera permission,
	        // nothing is pushed and the command still completes.
	        ScanAddressCommand = new DebouncedCommand(async tcs =>
	        {
		        if (await Roam.Utils.Permissions.HasPermission(Plugin.Permissions.Abstractions.Permission.Camera))
		        {
			        await _navigationService.PushModalAsync<ScanPage>(new ScanPage(scanAddressWorkflow), animated: true);
		        }

		        tcs.SetResult(true);
            });

	        // Opens the typed-entry page and completes tcs once the push has finished.
	        ServerAddressCommand = new DebouncedCommand(async tcs =>
	        {
                await _navigationService.PushPageAsync<ServerAddressPage>(null, animated: true);
		        tcs.SetResult(true);
	        });

            InitializeLayout();
        }

        /// <summary>
        /// Two rows: a star row holding the vertically centred welcome text, and an auto-sized
        /// white row at the bottom holding the two buttons.
        /// </summary>
        void InitializeLayout()
        {
            var mainLayout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star},
                    new RowDefinition { Height = GridLength.Auto}
                },
                Children =
                {
                    new StackLayout
                    {
                        Spacing = 0,
                        Padding = new Thickness(20),
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new Label
                            {
                                Text = AppResources.WelcomePageTitle,
                                FontSize = 28,
                                FontFamily = RobotoFont.Light,
                                Margin = new Thickness(0, 0, 0, 50),
                                TextColor = Palette.Common.TitleColor
                            },
                            new Label
                            {
                                Text =AppResources.QuestionNoQROrAddress,
                                FontSize = 17,
                                FontFamily = RobotoFont.Medium
                            },
                            new Label
                            {
                                Text = AppResources.ContactAdministrator,
                                FontSize = 12,
                                FontFamily = RobotoFont.Light
                            }
                        }
                    },
                    new Grid
                    {
                        BackgroundColor = Color.White,
                        Children =
                        {
                            new StackLayout
                            {
                                Spacing = 15,
                                Padding = new Thickness(20, 40),
                                Children =
                                {
                                    new Button
                                    {
                                        Text = AppResources.ScanQRCode,
                                        BackgroundColor = Palette.Common.Accent500,
                                        TextColor = Color.White,
                                        CornerRadius = 5,
                                        FontFamily = RobotoFont.Bold,
                                        FontSize = 16
                                    }.Bind(Button.CommandProperty, nameof(ScanAddressCommand)),

                                    new Button
                                    {
                                        Text = AppResources.TypeServerAddress,
                                        BackgroundColor = Palette.Common.Accent500,
                                        TextColor = Color.White,
                                        CornerRadius = 5,
                                        FontFamily = RobotoFont.Bold,
                                        FontSize = 16
                                    }.Bind(Button.CommandProperty, nameof(ServerAddressCommand))
                                }
                            }
                        }
                    }.SetGridRow(1)
                }
            };

            Content = mainLayout;
        }
    }
}
