/*
 * Checks OpenID Connect sign-in through the server's sign-in service and the Android head's Custom
 * Tab. The helper ShowLoginPage edits the server's config.json before the server starts, always
 * setting the OpenID URL and then applying the test's own changes. It picks who the sign-in
 * service signs in through the ROAM_OIDC_USER environment variable. The tests cover sign-in that
 * starts without any user action, token storage and refresh, logout, dual login, a failed sign-in
 * with a retry, and a cancelled sign-in followed by a user name and password login. LoginStatus
 * checks a given authorization header directly against the server's login call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Services.Authentication;
using Roam.View.Pages;
using Roam.View.Pages.Login;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// Signing in through OpenID Connect at the server stand-in's sign-in service, through the
    /// Custom Tab of the Android head.
    /// </summary>
    public class OpenIdTests : AppTest
    {
        /// <summary>
        /// Sign-in must start by itself and store the OIDC login type, the user and all three
        /// tokens; the auth header is the stored access token after "Bearer ".
        /// </summary>
        [Fact]
        public void SignInStartsByItselfAndDownloadsWithTheBearerToken() => InOwnProcess(async () =>
        {
            await ShowLoginPage();
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");

            Assert.Equal(LoginType.LoggedInViaOidc, App.DB.GetLoginType());
            Assert.Equal("alice", App.DB.GetUserId());
            var tokens = App.IocContainer.Resolve<ISecureRepository>();
            Assert.NotNull(tokens.Get<OpenIdToken>("IdTokenCacheKey"));
            Assert.NotNull(tokens.Get<OpenIdToken>("RefreshTokenCacheKey"));
            Assert.Equal("Bearer " + tokens.Get<OpenIdAccessToken>("AccessTokenCacheKey").Value,
                await App.IocContainer.Resolve<IAuthenticationService>().GetAuthenticationHeader());
            Assert.Equal(new[] { "F_INSPECT", "F_SITE" }, await LoginTests.NewTaskForms());
        });

        [Fact]
        public void UserNameComesFromTheIdTokenWithoutUserInfo() => InOwnProcess(async () =>
        {
            // With obtainUsername emptied in the config, the user id must still be set, so it
            // comes from the ID token.
            await ShowLoginPage(config => config["mobileConfig"]["obtainUsername"] = "");
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
            Assert.Equal("alice", App.DB.GetUserId());
        });

        [Fact]
        public void AccessTokenIsRefreshedBeforeItExpires() => InOwnProcess(async () =>
        {
            // With openIdTokenLifetime set to 120, the header fetched after login must differ from
            // the stored token, and the server must accept the new one.
            await ShowLoginPage(config => config["openIdTokenLifetime"] = 120);
            var server = App.DB.GetServerUrl();
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
            var stored = App.IocContainer.Resolve<ISecureRepository>().Get<OpenIdAccessToken>("AccessTokenCacheKey").Value;

            var header = await App.IocContainer.Resolve<IAuthenticationService>().GetAuthenticationHeader();
            Assert.NotEqual("Bearer " + stored, header);
            Assert.Equal(HttpStatusCode.OK, await LoginStatus(server, header));
        });

        [Fact]
        public void LogoutEndsTheSessionAtTheSignInService() => InOwnProcess(async () =>
        {
            await ShowLoginPage();
            var server = App.DB.GetServerUrl();
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
            // The header is captured before logout so the same token can be tried after it.
            var header = await App.IocContainer.Resolve<IAuthenticationService>().GetAuthenticationHeader();
            Assert.Equal(HttpStatusCode.OK, await LoginStatus(server, header));

            // The sign-in that LoginPage starts by itself afterwards must not sign anyone in again.
            Environment.SetEnvironmentVariable("ROAM_OIDC_USER", "nobody");
            await DownloadTests.TapMenu(AppResources.Logout, AppResources.LogoutConfirmYes);
            await WaitForPage<LoginPage>();
            // After logout the old header must be refused and the ID token gone from secure
            // storage.
            Assert.Equal(HttpStatusCode.Unauthorized, await LoginStatus(server, header));
            Assert.Null(App.IocContainer.Resolve<ISecureRepository>().Get<OpenIdToken>("IdTokenCacheKey"));
        });

        [Fact]
        public void DualLoginOffersBothMethodsWithTheServersLabels() => InOwnProcess(async () =>
        {
            // allowDualLogin makes the page offer both methods, with button labels that must match
            // the server's.
            var model = await ShowLoginPage(config => config["mobileConfig"]["allowDualLogin"] = true);
            await WaitFor(() => OnMain(() => model.ShowDualLoginView), "the dual login view");
            Assert.Equal("Sign in with your organisation", OnMain(() => model.OIDCButtonLabel));
            Assert.Equal("Sign in with user name and password", OnMain(() => model.BasicAuthButtonLabel));
            Assert.IsType<LoginPage>(ShownPage());

            // Choosing OpenID from the dual view must sign in with the OIDC login type.
            OnMain(() => { model.OIDCLoginCommand.Execute(null); return 0; });
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
            Assert.Equal(LoginType.LoggedInViaOidc, App.DB.GetLoginType());
        });

        [Fact]
        public void FailedSignInGetsItsAlertAndMayBeRetried() => InOwnProcess(async () =>
        {
            // Signing in an unknown user must raise the login error alert and then show the OpenID
            // view.
            var model = await ShowLoginPage(user: "nobody");
            await WaitFor(() => Alerts.Any(a => a.Message == AppResources.LoginError), "the login error alert");
            await WaitFor(() => OnMain(() => model.ShowOpenIdConnectView), "the OpenID view");

            // The user is switched back before the retry, so the retried sign-in succeeds.
            Environment.SetEnvironmentVariable("ROAM_OIDC_USER", "alice");
            OnMain(() => { model.RetryOpenIdConnectCommand.Execute(null); return 0; });
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
        });

        [Fact]
        public void CancelledSignInGetsItsAlertAndTheAlternativeMethodWorks() => InOwnProcess(async () =>
        {
            // A callback on the server's own site leads the Custom Tab nowhere, as when the user closes it.
            var model = await ShowLoginPage(config => config["mobileConfig"]["callback"] = "/oidc/closed");
            await WaitFor(() => Alerts.Any(a => a.Message == AppResources.LoginCancelled), "the login cancelled alert");
            // The page must show the OpenID view and allow a change of user account before the
            // fallback is tried.
            await WaitFor(() => OnMain(() => model.ShowOpenIdConnectView && model.IsAllowedUserAccountChange), "the OpenID view");

            // Forcing basic auth switches to the user name and password view, which LogInOn waits
            // for.
            OnMain(() => { model.ForceBasicAuthCommand.Execute(null); return 0; });
            await LoginTests.LogInOn(model, "alice", "Passw0rd!");
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
            Assert.Equal(LoginType.LoggedInViaBasicAuth, App.DB.GetLoginType());
        });

        /// <summary>
        /// Starts the server with its sign-in service on, signing in the user given, and the app
        /// with the server fixed; returns LoginPage's model once the page has appeared.
        /// </summary>
        private static async Task<LoginPageModel> ShowLoginPage(Action<JObject> configure = null, string user = "alice")
        {
            // Changing this variable later, as two tests do, changes who the next sign-in signs
            // in.
            Environment.SetEnvironmentVariable("ROAM_OIDC_USER", user);
            var server = StartServer(data =>
            {
                // data is the directory that StartServer passes in; its config.json is rewritten
                // before the server serves it.
                var file = Path.Combine(data, "config.json");
                var config = JObject.Parse(File.ReadAllText(file));
                config["mobileConfig"]["openIdAuthenticationUrl"] = "/oidc";
                // The OpenID URL is set before configure runs, so a test's configure can rely on
                // it being there.
                configure?.Invoke(config);
                File.WriteAllText(file, config.ToString());
            });
            StartApp(restrictions: $"ServerURL={server}");
            return (LoginPageModel)(await WaitForPage<LoginPage>()).BindingContext;
        }

        /// <summary>
        /// Sends the header to the server's login REST call and returns the status, OK for a valid
        /// token and Unauthorized once the session has ended.
        /// </summary>
        private static async Task<HttpStatusCode> LoginStatus(string server, string header)
        {
            using (var client = new HttpClient())
            {
                // Parse splits the header into its scheme and its token.
                client.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(header);
                return (await client.GetAsync($"{server}/rest/roam/login")).StatusCode;
            }
        }
    }
}
