/*
 * Logs in through an open link and checks the side menu's rows: My history, system logs with
 * sending the logs, About, and Update data, including while a background update is already
 * running. Tap finds a menu row by its label text by walking fixed child positions in the flyout's
 * layout and runs the row's tap command. Click finds a button by its text on a page's top stack
 * layout. Because both helpers index into children by position, they break if those page layouts
 * change. Each test starts with LogIn, which returns once MyTasksPage is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Roam.Data;
using Roam.Data.Model;
using Roam.Services;
using Roam.View.Pages;
using Roam.View.Pages.About;
using Roam.View.Pages.MyHistory;
using Roam.View.Pages.MyTasks;
using Roam.View.Pages.Tiles;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// The rows of the side menu, logged in as alice by a link.
    /// </summary>
    public class MenuTests : AppTest
    {
        /// <summary>
        /// Returns the server URL so a test can compare it with what the app shows.
        /// </summary>
        private static async Task<string> LogIn()
        {
            var server = StartServer();
            StartApp("alvovex-roam://open?url=" + server + "&username=alice&password=Passw0rd!");
            await WaitForPage<MyTasksPage>();
            return server;
        }

        /// <summary>
        /// Taps the menu row with the title, as a finger on it would.
        /// </summary>
        private static void Tap(string title) => OnMain(() =>
        {
            var menu = (MenuPage)((FlyoutPage)Application.Current.MainPage).Flyout;
            // The row's label is child 1 of the first inner stack in the item's content stack;
            // First throws when no row has the title.
            var row = ((StackLayout)((Grid)menu.Content).Children[0]).Children.OfType<Roam.View.Controls.MenuItem>()
                .First(item => ((Label)((StackLayout)((StackLayout)item.Content).Children[0]).Children[1]).Text == title);
            ((TapGestureRecognizer)row.GestureRecognizers[0]).Command.Execute(null);
            return 0;
        });

        private static void Click(Page page, string text) => OnMain(() =>
        {
            var button = ((StackLayout)((ContentPage)page).Content).Children.OfType<Button>().First(b => b.Text == text);
            // A button bound to a command runs it; otherwise SendClicked raises its Clicked event.
            if (button.Command != null)
                button.Command.Execute(null);
            else
                button.SendClicked();
            return 0;
        });

        [Fact]
        public void MyHistoryListsTheUploads() => InOwnProcess(async () =>
        {
            await LogIn();
            // The upload is written straight to the repository; its serialized details hold one
            // field whose Value is what the tile must show.
            App.IocContainer.Resolve<IRepository>().InsertOrReplace(new AlvovexUploadHistory
            {
                ServerId = "F_INSPECT_0001", FormId = "F_INSPECT", FormName = "Inspection", UploadedOn = DateTimeOffset.Now,
                SerializedRecordDetails = "{\"FieldDetails\":[{\"Label\":\"Title\",\"Value\":\"Warehouse roof\",\"FormFieldType\":1}]}"
            });
            Tap(AppResources.MyHistory);
            var page = await WaitForPage<UploadHistoryPage>();
            // Single requires exactly one list on the page and exactly one tile in it.
            var tile = OnMain(() => ((StackLayout)page.Content).Children.OfType<ListView>().Single().ItemsSource.Cast<TileCellViewModel>().Single());
            Assert.Equal(("Inspection", "Warehouse roof"), (tile.FormName, tile.TileFieldModels.Single().Value));
        });

        [Fact]
        public void SystemLogsShowTheLogAndSendLogsMailsIt() => InOwnProcess(async () =>
        {
            await LogIn();
            Tap(AppResources.SystemLogs);
            // The log list must not be empty after login.
            var logs = await WaitForPage<SystemLogsPage>();
            Assert.NotEmpty(OnMain(() => ((StackLayout)logs.Content).Children.OfType<ListView>().Single().ItemsSource.Cast<object>().ToList()));
            Click(logs, AppResources.SendLogs);
            var send = await WaitForPage<SendLogsPage>();
            // The same button text appears on both pages: the first click opens the send page and
            // the second sends, after which the app returns to the log list.
            Click(send, AppResources.SendLogs);
            await WaitForPage<SystemLogsPage>();
            // Exactly one file may be in the outbox directory, and its text must include the
            // update success message.
            var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(FileSystem.AppDataDirectory, "outbox")).Single());
            Assert.Contains(AppResources.UpdateDataSuccess, mail);
        });

        [Fact]
        public void AboutShowsTheVersionAndServer() => InOwnProcess(async () =>
        {
            var server = await LogIn();
            Tap(AppResources.AboutPageTitle);
            var page = await WaitForPage<AboutPage>();
            // The About rows are the stack layouts inside the content's second child, and each
            // row's value is its label at index 1; the second value is the server URL and the
            // third is the version.
            var texts = OnMain(() => ((StackLayout)((StackLayout)page.Content).Children[1]).Children.Cast<StackLayout>()
                .Select(row => ((Label)row.Children[1]).Text).ToList());
            Assert.Equal(server, texts[1]);
            Assert.Equal("2023.1.0", texts[2]);
        });

        [Fact]
        public void UpdateDataRunsAFullUpdate() => InOwnProcess(async () =>
        {
            await LogIn();
            Tap(AppResources.UpdateData);
            // Tapping Update data must end with the success alert.
            await WaitFor(() => Alerts.Any(a => a.Message == AppResources.UpdateDataSuccess), "the success alert");
        });

        [Fact]
        public void UpdateDataCancelsTheBackgroundUpdateFirst() => InOwnProcess(async () =>
        {
            await LogIn();
            var formData = App.IocContainer.Resolve<IFormDataService>();
            // The update started by login must finish first, so the running flag checked next
            // belongs only to the background update started here.
            await WaitFor(() => !formData.IsBackgroundDeltaDataUpdateRunning(), "the start's update");
            // The handler passed in does nothing and returns a completed task.
            await formData.RunUpdateFormsAndDataInBackground(e => Task.CompletedTask);
            Assert.True(formData.IsBackgroundDeltaDataUpdateRunning());
            Tap(AppResources.UpdateData);
            await WaitFor(() => Alerts.Any(a => a.Message == AppResources.UpdateDataSuccess), "the success alert");
            // After the tapped update succeeds, no background update may still be running.
            Assert.False(formData.IsBackgroundDeltaDataUpdateRunning());
        });
    }
}
