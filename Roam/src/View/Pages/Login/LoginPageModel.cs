/*
 * Runs the login screen. When the page appears it loads the server's mobile configuration, then
 * picks one of three modes: automatic OpenID Connect login, username/password (basic) login, or a
 * dual-login choice with translated button labels. The page binds to flags that are worked out
 * from four inputs: IsShowingBusy, IsUsingOpenIdConnect, IsUsingDualLogin and
 * IsUsingBasicAuthInsetView. Each setter therefore raises change notifications for every Show*
 * property that depends on it. A failed or undetermined server check shows an alert and hands off
 * to exit(), which logs out, moves to another page or ends the process.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Data;
using Roam.Font;
using Roam.Infrastructure;
using Roam.RestApi;
using Roam.Services;
using Roam.Services.Authentication;
using Roam.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.View.Pages.Login
{
	[Page(typeof(LoginPage))]
	public class LoginPageModel : BaseModel
	{
		private readonly IRoamConfigSettingsApiService _roamConfigSettingsApiService;
		private readonly IAuthenticationService _authenticationService;
		private readonly IAuthenticationResultHandler _authenticationResultHandler;
		private readonly IDeviceUtils _deviceUtils;
		private readonly IDialogService _dialogService;
		private readonly IMobileConfigService _mobileConfigService;
		private readonly INavigationService _navigationService;
		private readonly IPinnedKeysService _pinnedKeysService;
		private readonly IRepository _repository;

		public LoginPageModel (
			IRoamConfigSettingsApiService roamConfigSettingsApiService,
			IAuthenticationService authenticationService,
			IAuthenticationResultHandler authenticationResultHandler,
			IDeviceUtils deviceUtils,
			IDialogService dialogService,
			IMobileConfigService mobileConfigService,
			INavigationService navigationService,
			IKeepAliveService keepAliveService,
			IPinnedKeysService pinnedKeysService,
			IRepository repository)
		{
			_roamConfigSettingsApiService = roamConfigSettingsApiService;
			_authenticationService = authenticationService;
			_authenticationResultHandler = authenticationResultHandler;
			_deviceUtils = deviceUtils;
			_dialogService = dialogService;
			_mobileConfigService = mobileConfigService;
			_navigationService = navigationService;
			_pinnedKeysService = pinnedKeysService;
			_repository = repository;

			// Each command passes its handler a TaskCompletionSource<bool>. Every handler in this
			// class calls SetResult(true) when its work is done, including when basic-auth
			// validation fails.
			LoginCommand = new DebouncedCommand(new Action<TaskCompletionSource<bool>>(LoginWithBasicAuth));
			RetryOpenIdConnectCommand = new DebouncedCommand(new Action<TaskCompletionSource<bool>>(LoginWithOpenIdConfigDebounced));
			ForceBasicAuthCommand = new DebouncedCommand(new Action<TaskCompletionSource<bool>>(ForceBasicAuth));
			TogglePasswordCommand = new DebouncedCommand(new Action<TaskCompletionSource<bool>>(TogglePassword));
			// Used from the dual-login view. Clearing IsUsingDualLogin hides the choice, so once
			// busy is cleared the single-mode view shows. Which one depends on
			// IsUsingOpenIdConnect as OnAppearing left it.
			OIDCLoginCommand = new DebouncedCommand(new Action<TaskCompletionSource<bool>>(async (tcs) =>
			{
				IsShowingBusy = true;
				IsUsingDualLogin = false;
				await LoginWithOpenIdConfig();
				IsShowingBusy = false;
				tcs.SetResult(true);
			}));
			// Only swaps the inset. While not busy, ShowBasicAuthInsetView turns on and
			// ShowLoginInfoInsetView turns off. No login is attempted here.
			BasicAuthLoginCommand = new DebouncedCommand(new Action<TaskCompletionSource<bool>>((tcs) =>
			{
				IsUsingBasicAuthInsetView = true;
				tcs.SetResult(true);
			}));
		}

		/// <summary>
		/// Pre-fills the user name field. A change notification is raised only if the value
		/// differs.
		/// </summary>
		public void Initialise(string username)
		{
			Username = username;
		}

		public override async void OnAppearing()
		{
			base.OnAppearing();

			// Busy stays on from here until the end of the method, so the Show* views stay hidden
			// while the server is checked. A return taken before the end leaves it on.
			IsShowingBusy = true;
			// UWP first runs its own check, IsServerValidForUWP, on a separately fetched
			// configuration. Only Incompatible stops here; any other status falls through to the
			// general check, which fetches the configuration again.
			if (Device.RuntimePlatform == "UWP")
			{
				try
				{
					string serverUrl = _repository.GetServerRestUrl();
					var config  = await _mobileConfigService.GetConfiguration(serverUrl);

					var serverVersionCheckStatus = _authenticationService.IsServerValidForUWP(config);
					if (ServerCompatibility.Incompatible == serverVersionCheckStatus)
					{
						await _dialogService.DisplayAlert(AppResources.Info, AppResources.IncompatibleRoamVersion, AppResources.OK);
						await _navigationService.ReplaceRoot<WelcomePage>(false);
						return;
					}
				}
				catch (Exception)
				{
					await _dialogService.DisplayAlert(AppResources.Info, AppResources.ServerAuthConfigCheckingError, AppResources.OK);
					exit();
					return;
				}
			}
			// LoginWithOpenIdConfig keeps this flag true until its finally block runs. An
			// appearance while that login is still running therefore skips the server check, so a
			// second login is not started.
			if (IsLoggingInWithOpenId)
			{
				return;
			}

			try
			{
				var serverUrl = _repository.GetServerRestUrl();

				var config = await _mobileConfigService.GetConfiguration(serverUrl);
				// These are applied before the status switch, so they are set even on the
				// Incompatible path.
				IsAllowedUserAccountChange = config.AllowUserAccountChange;
				IsUsingDualLogin = config.AllowDualLogin;
				var status = await _authenticationService.IsConfiguredForOpenIdConnect(serverUrl, config);
				switch (status)
				{
					case ServerCompatibility.Incompatible:
						await _dialogService.DisplayAlert(AppResources.Info, AppResources.IncompatibleRoamVersion, AppResources.OK);
						await _navigationService.ReplaceRoot<WelcomePage>(false);
						return;
					case ServerCompatibility.CompatibleNotConfigured:
						IsUsingOpenIdConnect = false;
						break;
					case ServerCompatibility.CompatibleAndConfigured:
						IsUsingOpenIdConnect = true;
						break;
					// An undetermined status is handled like an exception while checking: alert,
					// then exit().
					case ServerCompatibility.Undetermined:
						await _dialogService.DisplayAlert(AppResources.Info, AppResources.ServerAuthConfigCheckingError, AppResources.OK);
						exit();
						return;
					// Any other status leaves IsUsingOpenIdConnect unchanged. Its field starts at
					// false, which means basic auth.
					default:
						break;
				}
			}
			catch (Exception)
			{
				await _dialogService.DisplayAlert(AppResources.Info, AppResources.ServerAuthConfigCheckingError, AppResources.OK);
				exit();
				return;
			}

			// Dual login comes before OpenID Connect, so no automatic OIDC login starts when the
			// server allows both. If a key is missing from the result, a built-in English label is
			// used. For example, a result holding only the basic-auth key gives the OIDC button
			// the label "OIDC".
			if (IsUsingDualLogin)
			{
				var locale = AppResources.Culture.Name;
				var keysToFetch = new[] { "Workflow.Login.UseOpenIdConnectAuth", "Workflow.Login.UseBasicAuth" };
				var translationResult = await _roamConfigSettingsApiService.DeviceTranslations(locale, keysToFetch);

				OIDCButtonLabel = translationResult.TryGetValue("Workflow.Login.UseOpenIdConnectAuth", out var oidcText) ? oidcText : "OIDC";
				BasicAuthButtonLabel = translationResult.TryGetValue("Workflow.Login.UseBasicAuth", out var basicText) ? basicText : "Username and Password";
			}
			else if (IsUsingOpenIdConnect)
			{
				// In OIDC-only mode the login starts at once, and busy stays on until it returns.
				await LoginWithOpenIdConfig();
			}
			IsShowingBusy = false;
		}

		/// <summary>
		/// async void, so OnAppearing calls it without awaiting and then returns. If pinned keys
		/// are in use, the forced logout is awaited first. After that, a server URL in the app
		/// config leads either to the server address page (if changing servers is allowed) or to an
		/// alert followed by killing the process. With no such URL, the app goes to the welcome
		/// page.
		/// </summary>
		private async void exit()
		{
			if (_pinnedKeysService.UsingPinnedKeys())
			{
				await _navigationService.ForceLogout();
			}
			if (!string.IsNullOrEmpty(_deviceUtils.GetServerUrlFromAppConfig()))
			{
				if (_deviceUtils.AllowChangeServer())
				{
					await _navigationService.ReplaceRoot<ServerAddressPage>(false);
				}
				else
				{
					await _navigationService.DisplayAlert(AppResources.Info, AppResources.ShutDown, AppResources.OK);
					System.Diagnostics.Process.GetCurrentProcess().Kill();
				}
			}
			else
			{
				await _navigationService.ReplaceRoot<WelcomePage>(false);
			}
		}

		/// <summary>
		/// The password starts masked.
		/// </summary>
		private bool _maskPassword = true;

		public string Username
		{
			get => _username;
			set
			{
				// Ordinal comparison skips the assignment when the value is the same, so bindings
				// are not notified for no change.
				if (string.Equals(_username, value, StringComparison.Ordinal))
				{
					return;
				}
				_username = value;
				OnPropertyChanged(nameof(Username));
			}
		}
		
		public string UsernameValidationText
		{
			get => _usernameValidationText;
			set
			{
				if (string.Equals(_usernameValidationText, value, StringComparison.Ordinal))
				{
					return;
				}
				_usernameValidationText = value;
				OnPropertyChanged(nameof(UsernameValidationText));
			}
		}

		public string Password
		{
			get => _password;
			set
			{
				if (string.Equals(_password, value, StringComparison.Ordinal))
				{
					return;
				}
				_password = value;
				OnPropertyChanged(nameof(Password));
			}
		}
		
		public string PasswordValidationText
		{
			get => _passwordValidationText;
			set
			{
				if (string.Equals(_passwordValidationText, value, StringComparison.Ordinal))
				{
					return;
				}
				_passwordValidationText = value;
				OnPropertyChanged(nameof(PasswordValidationText));
			}
		}
		
		/// <summary>
		/// Set only from the translations fetched in OnAppearing.
		/// </summary>
		public string OIDCButtonLabel
		{
			get => _oIDCButtonLabel;
			private set
			{
				if (string.Equals(_oIDCButtonLabel, value, StringComparison.Ordinal))
				{
					return;
				}
				_oIDCButtonLabel = value;
				OnPropertyChanged(nameof(OIDCButtonLabel));
			}
		}
		
		public string BasicAuthButtonLabel
		{
			get => _basicAuthButtonLabel;
			private set
			{
				if (string.Equals(_basicAuthButtonLabel, value, StringComparison.Ordinal))
				{
					return;
				}
				_basicAuthButtonLabel = value;
				OnPropertyChanged(nameof(BasicAuthButtonLabel));
			}
		}

		public bool MaskPassword
		{
			get => _maskPassword;
			set
			{
				if (_maskPassword == value)
				{
					return;
				}
				_maskPassword = value;
				OnPropertyChanged(nameof(MaskPassword));
			}
		}

		/// <summary>
		/// Starts true so that no Show* view is visible before OnAppearing has chosen a mode.
		/// </summary>
		private bool _isShowingBusy = true;

		public bool IsShowingBusy
		{
			get => _isShowingBusy;
			set
			{
				if (_isShowingBusy == value)
				{
					return;
				}
				_isShowingBusy = value;
				// Every Show* property includes !IsShowingBusy, so all of them must be re-read
				// when this changes.
				OnPropertyChanged(nameof(IsNotShowingBusy));
				OnPropertyChanged(nameof(ShowOpenIdConnectView));
				OnPropertyChanged(nameof(ShowBasicAuthView));
				OnPropertyChanged(nameof(ShowBasicAuthInsetView));
				OnPropertyChanged(nameof(ShowLoginInfoInsetView));
				OnPropertyChanged(nameof(ShowDualLoginView));
				OnPropertyChanged(nameof(IsShowingBusy));
			}
		}

		public bool IsNotShowingBusy => !IsShowingBusy;

		public bool IsUsingOpenIdConnect
		{
			get => _isUsingOpenIdConnect;
			set
			{
				if (_isUsingOpenIdConnect == value)
				{
					return;
				}

				_isUsingOpenIdConnect = value;
				// IsUsingBasicAuth is the negation of this property, so it changes whenever this
				// does.
				OnPropertyChanged(nameof(IsUsingBasicAuth));
				OnPropertyChanged(nameof(ShowBasicAuthView));
				OnPropertyChanged(nameof(ShowOpenIdConnectView));
				OnPropertyChanged(nameof(IsUsingOpenIdConnect));
			}
		}

		public bool IsUsingBasicAuth => !IsUsingOpenIdConnect;
		
		public bool IsUsingDualLogin
		{
			get => _isUsingDualLogin;
			set
			{
				if (_isUsingDualLogin == value)
				{
					return;
				}
				_isUsingDualLogin = value;
				// ShowOpenIdConnectView and ShowBasicAuthView both exclude dual login, so they
				// change with this flag as well.
				OnPropertyChanged(nameof(ShowDualLoginView));
				OnPropertyChanged(nameof(ShowOpenIdConnectView));
				OnPropertyChanged(nameof(ShowBasicAuthView));
				OnPropertyChanged(nameof(IsUsingDualLogin));
			}
		}
		
		public bool IsUsingBasicAuthInsetView
		{
			get => _isUsingBasicAuthInsetView;
			set
			{
				if (_isUsingBasicAuthInsetView == value)
				{
					return;
				}
				_isUsingBasicAuthInsetView = value;
				OnPropertyChanged(nameof(ShowBasicAuthInsetView));
				OnPropertyChanged(nameof(ShowLoginInfoInsetView));
				OnPropertyChanged(nameof(IsUsingBasicAuthInsetView));
			}
		}

		/// <summary>
		/// Example: not busy, OIDC on and dual login on gives false here. Only the dual-login view
		/// shows.
		/// </summary>
		public bool ShowOpenIdConnectView => !IsShowingBusy && IsUsingOpenIdConnect && !ShowDualLoginView;

		public bool ShowBasicAuthView => !IsShowingBusy && IsUsingBasicAuth && !ShowDualLoginView;
		
		/// <summary>
		/// ShowBasicAuthInsetView and ShowLoginInfoInsetView are complements while not busy, and
		/// both are false while busy.
		/// </summary>
		public bool ShowBasicAuthInsetView => !IsShowingBusy && IsUsingBasicAuthInsetView;

		public bool ShowLoginInfoInsetView => !IsShowingBusy && !IsUsingBasicAuthInsetView;

		public bool ShowDualLoginView => !IsShowingBusy && IsUsingDualLogin;

		/// <summary>
		/// True only while LoginWithOpenIdConfig is running. OnAppearing reads it as a re-entry
		/// guard.
		/// </summary>
		public bool IsLoggingInWithOpenId
		{
			get => _isLoggingInWithOpenId;
			set
			{
				if (_isLoggingInWithOpenId == value)
				{
					return;
				}

				_isLoggingInWithOpenId = value;
				OnPropertyChanged(nameof(IsLoggingInWithOpenId));
			}
		}

		/// <summary>
		/// Copied from the server configuration's AllowUserAccountChange in OnAppearing.
		/// </summary>
		public bool IsAllowedUserAccountChange
		{
			get => _isAllowedUserAccountChange;
			private set
			{
				if (_isAllowedUserAccountChange == value)
				{
					return;
				}
				_isAllowedUserAccountChange = value;
				OnPropertyChanged(nameof(IsAllowedUserAccountChange));
			}
		}

		/// <summary>
		/// Assigned once in the constructor. The setter raises a notification only when a different
		/// instance is assigned.
		/// </summary>
		public ICommand LoginCommand
		{
			get => _loginCommand;
			set
			{
				if (Equals(_loginCommand, value))
				{
					return;
				}

				_loginCommand = value;
				OnPropertyChanged(nameof(LoginCommand));
			}
		}

		public ICommand RetryOpenIdConnectCommand
		{
			get => _retryOpenIdConnectCommand;
			set
			{
				if (Equals(_retryOpenIdConnectCommand, value))
				{
					return;
				}

				_retryOpenIdConnectCommand = value;
				OnPropertyChanged(nameof(RetryOpenIdConnectCommand));
			}
		}

		public ICommand ForceBasicAuthCommand
		{
			get => _forceBasicAuthCommand;
			set
			{
				if (Equals(_forceBasicAuthCommand, value))
				{
					return;
				}

				_forceBasicAuthCommand = value;
				OnPropertyChanged(nameof(ForceBasicAuthCommand));
			}
		}
		
		public ICommand TogglePasswordCommand
		{
			get => _togglePasswordCommand;
			set
			{
				if (Equals(_togglePasswordCommand, value))
				{
					return;
				}

				_togglePasswordCommand = value;
				OnPropertyChanged(nameof(TogglePasswordCommand));
			}
		}
		
		public ICommand OIDCLoginCommand
		{
			get => _oIDCLoginCommand;
			set
			{
				if (Equals(_oIDCLoginCommand, value))
				{
					return;
				}

				_oIDCLoginCommand = value;
				OnPropertyChanged(nameof(OIDCLoginCommand));
			}
		}
		
		public ICommand BasicAuthLoginCommand
		{
			get => _basicAuthLoginCommand;
			set
			{
				if (Equals(_basicAuthLoginCommand, value))
				{
					return;
				}

				_basicAuthLoginCommand = value;
				OnPropertyChanged(nameof(BasicAuthLoginCommand));
			}
		}

		private string _username;
		private string _usernameValidationText;
		private string _password;
		private string _passwordValidationText;
		private string _oIDCButtonLabel;
		private string _basicAuthButtonLabel;
		private bool _isUsingOpenIdConnect;
		private bool _isUsingDualLogin;
		private bool _isUsingBasicAuthInsetView;
		private bool _isLoggingInWithOpenId;
		private bool _isAllowedUserAccountChange;
		private ICommand _loginCommand;
		private ICommand _retryOpenIdConnectCommand;
		private ICommand _forceBasicAuthCommand;
		private ICommand _togglePasswordCommand;
		private ICommand _oIDCLoginCommand;
		private ICommand _basicAuthLoginCommand;

		/// <summary>
		/// Both messages are cleared first so stale errors disappear. Both fields are always
		/// checked, so both errors can show at once. Example: Username "  " and Password "x" give
		/// false, with only the user name message set, because whitespace counts as empty.
		/// </summary>
		private bool IsValid ()
		{
			var isValid = true;

			//Reset error messages.
			UsernameValidationText = null;
			PasswordValidationText = null;

			if (string.IsNullOrWhiteSpace (Username))
			{
				isValid = false;
				UsernameValidationText = AppResources.RequiredField;
			}

			if (string.IsNullOrWhiteSpace (Password))
			{
				isValid = false;
				PasswordValidationText = AppResources.RequiredField;
			}

			return isValid;
		}

		private async Task LoginWithOpenIdConfig()
		{
			try
			{
				// Set before the Chrome check, so the finally block clears it whether the method
				// returns early, completes or throws.
				IsLoggingInWithOpenId = true;
				if(!_deviceUtils.IsChromeInstalled)
				{
					// Without Chrome no login is attempted. The caller then clears busy and shows
					// the mode's view again.
					await _dialogService.DisplayAlert(AppResources.Info, AppResources.ChromeInstallPrompt, AppResources.OK);
					return;
				}
				var authResult = await _authenticationService.LoginWithOpenIdConnect();

				// Whatever status comes back from the OpenID Connect login is passed to the result
				// handler.
				await _authenticationResultHandler.Handle(authResult);
			}
			finally
			{
				IsLoggingInWithOpenId = false;
			}
		}

		private async void LoginWithBasicAuth(TaskCompletionSource<bool> tcs)
		{
			if (IsValid())
			{
				var result = await _authenticationService.LoginWithBasicAuthentication(Username, Password);
				// The password field is cleared before the handler runs, so the expired password
				// is not left in it.
				if (AuthenticationStatus.ExpiredPassword.Equals(result))
				{
					//Clear password when it has expired
					Password = null;
				}

				await _authenticationResultHandler.Handle(result);
			}
			// Reached when validation fails as well, so the command always completes.
			tcs.SetResult(true);
		}

		private async void LoginWithOpenIdConfigDebounced(TaskCompletionSource<bool> tcs)
		{
			// Busy hides every Show* view while the retry runs.
			IsShowingBusy = true;
			await LoginWithOpenIdConfig();
			IsShowingBusy = false;
			tcs.SetResult(true);
		}

		private void ForceBasicAuth(TaskCompletionSource<bool> tcs)
		{
			// If not busy and not in dual login, this switches the page from the OIDC view to the
			// basic-auth view.
			IsUsingOpenIdConnect = false;
			tcs.SetResult(true);
		}

		private void TogglePassword(TaskCompletionSource<bool> tcs)
		{
			// Flips the masking state that the page binds to the password field.
			MaskPassword = !MaskPassword;
			tcs.SetResult(true);
		}
	}
}
