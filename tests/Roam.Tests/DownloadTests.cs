/*
 * Drives the app through login and download against a test server started per test, then checks
 * what reached the app's database and what the server still holds. Each test body is an async
 * lambda handed to InOwnProcess; LogIn starts the server, optionally rewriting its data folder
 * first, and logs in. Resume moves the activity to the back and front to reach the app's resume
 * path, and TapMenu executes a side menu row with a preset answer for its confirmation. AddSite
 * posts a record straight to the server so a later download has something new, and AssertLoggedOut
 * checks the local wipe and that the server dropped the installation.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ActivityHost = Android.App.ActivityHost;
using Autofac;
using Newtonsoft.Json.Linq;
using Roam.Data.Model;
using Roam.Services.Authentication;
using Roam.Styles;
using Roam.View.Pages;
using Roam.View.Pages.Login;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// The server's configuration and the first download after login, the updates on resume, and
    /// logging out or changing server from the menu.
    /// </summary>
    public class DownloadTests : AppTest
    {
        [Fact]
        public void FirstDownloadBringsConfigurationFormsAndData() => InOwnProcess(async () =>
        {
            await LogIn();

            // The configuration comes back through the container's service, so these checks read
            // what the first download stored, not the server's file.
            var config = await App.IocContainer.Resolve<IMobileConfigService>().GetConfiguration();
            Assert.Equal(new Version(2023, 1, 0), config.WebAppVersion);
            Assert.Equal(300, config.KeepAlive);
            // Index 4 of the accent codes is expected to feed Accent500, so the next assertion
            // shows the downloaded color reached the style palette.
            Assert.Equal("#00B050", App.DB.GetAccentColorCodes()[4]);
            Assert.Equal(Color.FromHex("#00B050"), Palette.Common.Accent500);
            Assert.NotNull(ResourceImage.Logo);

            // Ids are sorted before comparing, so the order in which forms are stored does not
            // matter.
            Assert.Equal(new[] { "F_ACTION", "F_INSPECT", "F_SITE" }, App.DB.GetAllForms().Select(f => f.UniqueId).OrderBy(id => id));
            Assert.True(App.DB.GetForm("F_INSPECT").IsCreatable);
            // Hidden lookup values are dropped first, so only the values a user can pick are
            // compared.
            Assert.Equal(new[] { "OPENSTS_1", "OPENSTS_2" }, App.DB.GetLookupValues("LKP_STATUS").Where(v => !v.IsHidden).Select(v => v.Value).OrderBy(v => v));
            Assert.Contains(App.DB.GetReferentialDataForList("L_SITE"), r => r.UniqueId == "F_SITE_0001");
            Assert.Equal("QT_SAFETY", App.DB.GetQuestionnaireTemplates().Single().UniqueId);
            Assert.NotNull(App.DB.GetQuestionnaireTemplatesLastModified());
            // After a first download a last-modified time is expected for questionnaire templates,
            // but no last-deleted time.
            Assert.Null(App.DB.GetQuestionnaireTemplatesLastDeleted());
            Assert.NotNull(App.DB.GetProfileValue("lastDownloadTime"));
            // F_ACTION is downloaded but missing here, so not every form is offered on the New
            // task tab.
            Assert.Equal(new[] { "F_INSPECT", "F_SITE" }, await LoginTests.NewTaskForms());
        });

        [Fact]
        public void ResumeDownloadsTheChangesByItself() => InOwnProcess(async () =>
        {
            var server = await LogIn();
            var site = AddSite(server);
            var before = App.DB.GetProfileValue("lastDownloadTime");
            // Setting the last update to 25 hours ago makes the data old enough that resume
            // downloads the changes, with no alert, as the Empty check below requires.
            App.DB.SaveSetting(RoamSetting.LastRefDataUpdateLocalTime, DateTimeOffset.Now.AddHours(-25));

            Resume();
            // Polls until the last update time is within the past minute, which only the resume
            // download can set.
            await WaitFor(() => App.DB.GetLastReferenceDataUpdateLocalTime() > DateTimeOffset.Now.AddMinutes(-1), "the delta download");
            Assert.Contains(App.DB.GetReferentialDataForList("L_SITE"), r => r.UniqueId == site);
            Assert.NotEqual(before, App.DB.GetProfileValue("lastDownloadTime"));
            Assert.Empty(Alerts);
        });

        [Fact]
        public void ResumeAsksBeforeDownloadingWithoutDeltaDownload() => InOwnProcess(async () =>
        {
            // The prepare callback gets the server's data folder and swaps version 2023.1.0 for
            // 10.1.0 in config.json; with that version the app is expected to ask before
            // downloading.
            var server = await LogIn(data => File.WriteAllText(Path.Combine(data, "config.json"),
                File.ReadAllText(Path.Combine(data, "config.json")).Replace("\"2023.1.0\"", "\"10.1.0\"")));
            var site = AddSite(server);
            // Eight days old: older than the silent case above, younger than the 15 days that
            // force a full update.
            App.DB.SaveSetting(RoamSetting.LastRefDataUpdateLocalTime, DateTimeOffset.Now.AddDays(-8));
            // Answers Yes to any alert offering it and null to every other, so the download
            // question is accepted.
            Answer((title, message, buttons) => buttons.Contains(AppResources.Yes) ? AppResources.Yes : null);

            Resume();
            await WaitFor(() => App.DB.GetReferentialDataForList("L_SITE").Any(r => r.UniqueId == site), "the new site");
            Assert.Contains(Alerts, a => a.Message == AppResources.DownloadFormsAndDataQuestion);
        });

        [Fact]
        public void ResumeForcesAFullUpdateOfOldData() => InOwnProcess(async () =>
        {
            var server = await LogIn();
            var site = AddSite(server);
            App.DB.SaveSetting(RoamSetting.LastRefDataUpdateLocalTime, DateTimeOffset.Now.AddDays(-15));
            Answer((title, message, buttons) => buttons.Contains(AppResources.OK) ? AppResources.OK : null);

            Resume();
            await WaitFor(() => App.DB.GetReferentialDataForList("L_SITE").Any(r => r.UniqueId == site), "the new site");
            // The expected message is formatted with 14, so data 15 days old is past the limit the
            // alert names and the download goes ahead after OK.
            Assert.Contains(Alerts, a => a.Message == string.Format(AppResources.DataExpiredDownloadFormsAndDataQuestion, 14));
            Assert.True(App.DB.GetLastReferenceDataUpdateLocalTime() > DateTimeOffset.Now.AddMinutes(-1));
        });

        [Fact]
        public void LogoutDeregistersWipesAndShowsWelcomePage() => InOwnProcess(async () =>
        {
            var server = await LogIn();
            await TapMenu(AppResources.Logout, AppResources.LogoutConfirmYes);
            await WaitForPage<WelcomePage>();
            await AssertLoggedOut(server);
        });

        [Fact]
        public void LogoutWithAFixedServerShowsLoginPage() => InOwnProcess(async () =>
        {
            var model = await LoginTests.ShowLoginPage();
            // The server URL is read before login because AssertLoggedOut needs it after the
            // logout has wiped the local data.
            var server = App.DB.GetServerUrl();
            await LoginTests.LogInOn(model, "alice", "Passw0rd!");
            await WaitFor(() => OnMain(() => Application.Current.MainPage is MainPage), "the main page");
            await TapMenu(AppResources.Logout, AppResources.LogoutConfirmYes);
            await WaitForPage<LoginPage>();
            await AssertLoggedOut(server);
        });

        [Fact]
        public void ChangeServerLogsOutAndShowsWelcomePage() => InOwnProcess(async () =>
        {
            var server = await LogIn();
            // Change server asks the same confirmation as logout, so the same answer is used.
            await TapMenu(AppResources.ChangeServer, AppResources.LogoutConfirmYes);
            await WaitForPage<WelcomePage>();
            await AssertLoggedOut(server);
        });

        /// <summary>
        /// prepare is passed on to StartServer; ResumeAsksBeforeDownloadingWithoutDeltaDownload
        /// uses it to edit the server's files before the app first talks to it.
        /// </summary>
        private static async Task<string> LogIn(Action<string> prepare = null)
        {
            var server = StartServer(prepare);
            await StartLoggedIn(server);
            return server;
        }

        private static void Resume()
        {
            // Sending the activity to the back and then to the front puts the app through pause
            // and resume without a restart.
            ActivityHost.MoveToBack();
            ActivityHost.MoveToFront();
        }

        /// <summary>
        /// Taps the side menu's row and answers the confirmation with the button given.
        /// </summary>
        internal static async Task TapMenu(string title, string answer)
        {
            // The answer is registered before the tap so the confirmation is answered as soon as
            // it appears; other prompts get null.
            Answer((t, message, buttons) => buttons.Contains(answer) ? answer : null);
            OnMain(() =>
            {
                var menu = ((MainPage)Application.Current.MainPage).Flyout;
                // Single fails the test unless exactly one menu row holds a label with the title;
                // the row's first gesture recognizer command is then executed as a tap would.
                var row = Descendants(menu).OfType<View.Controls.MenuItem>()
                    .Single(item => Descendants(item).OfType<Label>().Any(label => label.Text == title));
                ((TapGestureRecognizer)row.GestureRecognizers[0]).Command.Execute(null);
                // The dummy 0 makes this a value-returning lambda, the form OnMain takes
                // throughout these tests.
                return 0;
            });
            // The menu action counts as done once MainPage has been replaced, whichever page
            // follows.
            await WaitFor(() => OnMain(() => !(Application.Current.MainPage is MainPage)), "the menu's action");
        }

        /// <summary>
        /// Depth-first: each child comes before its own descendants, and the element itself is not
        /// included.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            element.LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        private static async Task AssertLoggedOut(string server)
        {
            Assert.Equal(LoginType.NotLoggedIn, App.DB.GetLoginType());
            Assert.Empty(App.DB.GetAllForms());
            Assert.Null(App.DB.GetUserId());
            using (var client = Client())
            {
                var body = new StringContent(new JObject { ["installationId"] = App.InstallationId }.ToString(), Encoding.UTF8, "application/json");
                // A second unregister must give 404, showing logout already removed this
                // installation from the server.
                var response = await client.PostAsync($"{server}/rest/roam/device/unregister", body);
                Assert.Equal(System.Net.HttpStatusCode.NotFound, response.StatusCode);
            }
        }

        /// <summary>
        /// Saves a new active site in the north region on the server and returns its id.
        /// </summary>
        private static string AddSite(string server)
        {
            // A new F_SITE record with name, status and region values; the server's reply carries
            // the id it assigned.
            var upload = JObject.Parse("{\"F_SITE\": {\"new\": {\"FF_SITE_NAME\": {\"value\": \"Hilltop yard\"}, " +
                "\"FF_SITE_STATUS\": {\"value\": \"STATUSX_1\"}, \"FF_SITE_REGION\": {\"value\": \"REGIONS_1\"}}}}");
            using (var client = Client())
            {
                // .Result blocks on the request, so the site exists on the server before the
                // caller resumes the app.
                var response = client.PostAsync($"{server}/rest/roam/saveForm?bpdId=F_SITE&includeAllAttachments=True",
                    new StringContent(upload.ToString(), Encoding.UTF8, "application/json")).Result;
                return (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["uniqueId"];
            }
        }
    }
}
