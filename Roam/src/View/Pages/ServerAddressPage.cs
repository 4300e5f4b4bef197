/*
 * Shows an entry prefilled with the stored address and a submit button, both bound by name to this
 * page's ServerAddress and SubmitCommand. Tapping the button runs Submit through a
 * DebouncedCommand. Submit hands the address to the settings service, which is where validation
 * happens: a ValidationException becomes an alert and ends the submit, and any other outcome
 * pushes the login page. The constructor sets the binding context and the initial value before it
 * builds the layout.
 */
using System.Windows.Input;
using Roam.Font;
using Roam.Infrastructure;
using Roam.Services;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Login;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// The user types the server address. A valid address is stored and the login page follows;
    /// an invalid one gets an alert and the page stays. The page is its own binding context.
    /// </summary>
    public class ServerAddressPage : BaseContentPage
    {
        private readonly INavigationService _navigationService;
        private readonly ISettingsService _settingsService;
        private string _serverAddress;

        public string ServerAddress
        {
            get => _serverAddress;
            set
            {
                // Returning on an unchanged value skips OnPropertyChanged, so a binding that
                // writes back the same text raises no further notification.
                if (_serverAddress == value)
                    return;
                _serverAddress = value;
                OnPropertyChanged();
            }
        }

        public ICommand SubmitCommand { get; }

        public ServerAddressPage(INavigationService navigationService, ISettingsService settingsService)
        {
            _navigationService = navigationService;
            _settingsService = settingsService;

            // This is set before InitializeLayout, so the Bind calls there resolve ServerAddress
            // and SubmitCommand against the page itself.
            BindingContext = this;
            BackgroundColor = Palette.Common.OffWhite;
            NavigationPage.SetHasNavigationBar(this, false);
            ServerAddress = settingsService.GetServerAddress();
            // The callback completes tcs only after Submit has finished, including any alert it
            // shows or the push of the login page.
            SubmitCommand = new DebouncedCommand(async tcs =>
            {
                await Submit();
                tcs.SetResult(true);
            });

            InitializeLayout();
        }

        private async System.Threading.Tasks.Task Submit()
        {
            try
            {
                // A null address is sent as an empty string, so the settings service always
                // receives a string and decides whether it is valid.
                _settingsService.SetServerAddress(ServerAddress ?? string.Empty);
            }
            catch (ValidationException e)
            {
                await _navigationService.DisplayAlert(AppResources.Info, e.Message, AppResources.OK);
                // Returning here keeps the user on this page with the typed text unchanged, so
                // they can correct it and submit again.
                return;
            }

            await _navigationService.PushPageAsync<LoginPage>(null, animated: true);
        }

        private void InitializeLayout()
        {
            // The nav bar sits in row 0, which is the grid default because it sets no row. The
            // entry stack fills the star row, and the button takes the auto row at the bottom.
            Content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children =
                {
                    new NavBar(AppResources.TypeServerAddress),
                    new StackLayout
                    {
                        Padding = new Thickness(0, 20, 15, 0),
                        Children =
                        {
                            new CustomEntry(AppResources.ServerAddress, keyboard: Keyboard.Url)
                                .Bind(CustomEntry.TextProperty, nameof(ServerAddress))
                        }
                    }.SetGridRow(1),
                    new Button
                    {
                        Text = AppResources.Submit,
                        BackgroundColor = Palette.Common.Accent500,
                        TextColor = Color.White,
                        CornerRadius = 5,
                        FontFamily = RobotoFont.Bold,
                        FontSize = 16,
                        Margin = new Thickness(20, 40)
                    }.Bind(Button.CommandProperty, nameof(SubmitCommand)).SetGridRow(2)
                }
            };
        }
    }
}
