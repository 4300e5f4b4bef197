/*
 * Drives login with user name and password, both on LoginPage and from a deep link, and checks
 * what each outcome leaves in the app database, the shown page and the alert list. ShowLoginPage
 * starts a server and the app with the server URL fixed by restrictions, then waits until the
 * page's busy state ends. LogInOn then waits for the user name and password view before it fills
 * the fields and runs the login command. NewTaskForms opens the new task tab and reads back the
 * form ids, which the successful logins compare with the server's two forms. The OpenID tests call
 * LogInOn and NewTaskForms too.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Roam.Services;
using Roam.Services.Authentication;
using Roam.View.Pages;
using Roam.View.Pages.Login;
using Roam.View.Pages.NewTask;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// Logging in with user name and password on LoginPage or from a link, and the alerts of a
    /// refused login.
    /// </summary>
    public class LoginTests : AppTest
    {
        /// <summary>
        /// A good login must end on MainPage with the user id, the login type and a synced push
        /// token stored, and with no alert shown.
        /// </summary>
        [Fact]
        public void LoginOnLoginPageDownloadsAndShowsTheServersForms() => InOwnProcess(async () =>
        {
            var model = await ShowLoginPage();
            await LogInOn(model, "alice", "Passw0rd!");
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");

            Assert.Equal(new[] { "F_INSPECT", "F_SITE" }, await NewTaskForms());
            Assert.Equal("alice", App.DB.GetUserId());
            Assert.Equal(LoginType.LoggedInViaBasicAuth, App.DB.GetLoginType());
            Assert.True(App.DB.GetPnsTokenSyncStatus());
            // The stored push token must match the token file in the app data directory.
            Assert.Equal(File.ReadAllText(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "firebase-token")),
                App.DB.GetPushNotificationServiceToken());
            Assert.Empty(Alerts);
        });

        /// <summary>
        /// A wrong password and a locked account take the same path, so only the user, the password
        /// and the expected alert differ.
        /// </summary>
        [Fact]
        public void WrongPasswordGetsAuthenticationFailed() => InOwnProcess(() => RefusedLoginGetsItsAlert("alice", "wrong", AppResources.AuthenticationFailed));

        [Fact]
        public void LockedUserGetsMaxLoginAttemptsReached() => InOwnProcess(() => RefusedLoginGetsItsAlert("bob", "Passw0rd!", AppResources.MaxLoginAttemptsReached));

        /// <summary>
        /// Waits for an alert with exactly the given message, then checks that the login left the
        /// app on LoginPage and still not logged in.
        /// </summary>
        private static async Task RefusedLoginGetsItsAlert(string user, string password, string alert)
        {
            var model = await ShowLoginPage();
            await LogInOn(model, user, password);
            // The second argument of WaitFor names what is awaited.
            await WaitFor(() => Alerts.Any(a => a.Message == alert), alert);
            Assert.IsType<LoginPage>(ShownPage());
            Assert.Equal(LoginType.NotLoggedIn, App.DB.GetLoginType());
        }

        /// <summary>
        /// With an expired password, the server's password page must open in the browser, the typed
        /// password must be cleared and no login type may be stored.
        /// </summary>
        [Fact]
        public void ExpiredPasswordOpensTheServersPasswordPage() => InOwnProcess(async () =>
        {
            var model = await ShowLoginPage();
            // The server URL is read after ShowLoginPage has stored it, so the expected browser
            // address can be built from it.
            var server = App.DB.GetServerUrl();
            await LogInOn(model, "carol", "Passw0rd!");
            await WaitFor(() => Xamarin.Essentials.Browser.LastOpened != null, "the browser");
            Assert.Equal(new Uri(server + "/passwordExpired?redirectToRoam=true"), Xamarin.Essentials.Browser.LastOpened);
            Assert.Null(OnMain(() => model.Password));
            Assert.Equal(LoginType.NotLoggedIn, App.DB.GetLoginType());
        });

        /// <summary>
        /// Only the user name is set, so validation must flag the password as required and leave
        /// the user name's text null, with no call, alert or stored user.
        /// </summary>
        [Fact]
        public void EmptyFieldIsRefusedBeforeAnyCall() => InOwnProcess(async () =>
        {
            var model = await ShowLoginPage();
            OnMain(() => { model.Username = "alice"; model.LoginCommand.Execute(null); return 0; });
            await WaitFor(() => OnMain(() => model.PasswordValidationText) == AppResources.RequiredField, "the required field text");
            Assert.Null(OnMain(() => model.UsernameValidationText));
            Assert.Empty(Alerts);
            Assert.Null(App.DB.GetUserId());
            Assert.IsType<LoginPage>(ShownPage());
        });

        /// <summary>
        /// A login link that carries the server, the user and the password logs in without
        /// LoginPage, and the link's server URL is stored.
        /// </summary>
        [Fact]
        public void LinkWithUserAndPasswordLogsIn() => InOwnProcess(async () =>
        {
            var server = StartServer();
            StartApp($"alvovex-roam://login?url={server}&username=alice&password=Passw0rd!");
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
            Assert.Equal(new[] { "F_INSPECT", "F_SITE" }, await NewTaskForms());
            Assert.Equal(server, App.DB.GetServerUrl());
        });

        /// <summary>
        /// The restrictions fix the server, so the link's different URL (the server plus
        /// "/elsewhere") is ignored and the managed URL is stored.
        /// </summary>
        [Fact]
        public void LinkToAnotherServerLogsInToTheManagedServer() => InOwnProcess(async () =>
        {
            var server = StartServer();
            StartApp($"alvovex-roam://login?url={server}/elsewhere&username=alice&password=Passw0rd!", $"ServerURL={server}");
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
            Assert.Equal(server, App.DB.GetServerUrl());
        });

        /// <summary>
        /// Without a password the link stops on LoginPage with the user name already filled in.
        /// </summary>
        [Fact]
        public void LinkWithUserOnlyFillsInTheLoginPage() => InOwnProcess(async () =>
        {
            var server = StartServer();
            StartApp($"alvovex-roam://login?url={server}&username=alice");
            var page = await WaitForPage<LoginPage>();
            Assert.Equal("alice", OnMain(() => ((LoginPageModel)page.BindingContext).Username));
        });

        /// <summary>
        /// Starts the server and the app with the server fixed by the managed configuration, and
        /// waits until LoginPage has checked the server.
        /// </summary>
        internal static async Task<LoginPageModel> ShowLoginPage(Action<string> prepare = null)
        {
            // prepare is handed to StartServer unchanged; a null value means no preparation.
            var server = StartServer(prepare);
            StartApp(restrictions: $"ServerURL={server}");
            var model = (LoginPageModel)(await WaitForPage<LoginPage>()).BindingContext;
            // IsShowingBusy going false marks the end of the server check, so callers get a page
            // that is ready for input.
            await WaitFor(() => OnMain(() => model.IsShowingBusy) == false, "the server check");
            return model;
        }

        internal static async Task LogInOn(LoginPageModel model, string user, string password)
        {
            // The fields are set only once the user name and password view is shown.
            await WaitFor(() => OnMain(() => model.ShowBasicAuthView), "the user name and password view");
            OnMain(() => { model.Username = user; model.Password = password; model.LoginCommand.Execute(null); return 0; });
        }

        /// <summary>
        /// Opens the New task tab and returns the ids of the forms it offers.
        /// </summary>
        internal static async Task<string[]> NewTaskForms()
        {
            // The 0 only gives the lambda a result for OnMain and is discarded.
            OnMain(() => { App.IocContainer.Resolve<INavigationService>().OpenMainPageTab<NewTaskPage>(); return 0; });
            var model = (NewTaskPageModel)(await WaitForPage<NewTaskPage>()).BindingContext;
            // NewTaskGrids is null until the grids load, so the null-conditional result is
            // compared with true.
            await WaitFor(() => OnMain(() => model.NewTaskGrids?.Any()) == true, "the new task grid");
            // The form ids of all grids are flattened and sorted, so the comparison does not
            // depend on grid or tile order.
            return OnMain(() => model.NewTaskGrids.SelectMany(g => g.TasksList).Select(f => f.UniqueId).OrderBy(id => id).ToArray());
        }
    }
}
