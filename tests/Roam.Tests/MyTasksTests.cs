/*
 * Checks the My tasks and location-aware tabs after logging in through an open link with a device
 * position set from an environment variable. Model and TabTitle find a tab by the type of its
 * NavigationPage's root page and read the model or the tab title, which carries the badge count.
 * The tests check the single task tile and its count, then open a task, discard a change, reopen
 * it, change it and save it, reading the server's record over REST each time. They also check the
 * offline list of records stored on the device, and the nearby-records list, its map pins and the
 * form a pin opens. LogIn stores the server URL in _server for the REST reads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Autofac;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.View.Pages;
using Roam.View.Pages.LocationAware;
using Roam.View.Pages.LocationAware.MapPage;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Date;
using Roam.View.Pages.Fields.Text;
using Roam.View.Pages.MyTasks;
using Roam.View.Pages.Tiles;
using Xamarin.Forms;
using Xunit;
using Application = Xamarin.Forms.Application;

namespace Roam.Tests
{
    /// <summary>
    /// The My tasks and location-aware tabs against the server stand-in, logged in as alice by a link.
    /// </summary>
    public class MyTasksTests : AppTest
    {
        /// <summary>
        /// Set by each LogIn, so it always holds the server that the current test started.
        /// </summary>
        private static string _server;

        private static async Task<MainPage> LogIn()
        {
            // The position must be set before the app starts.
            Environment.SetEnvironmentVariable("ROAM_POSITION", "51.5074,-0.1278");
            _server = StartServer();
            StartApp("alvovex-roam://open?url=" + _server + "&username=alice&password=Passw0rd!");
            await WaitForPage<MyTasksPage>();
            return OnMain(() => (MainPage)Application.Current.MainPage);
        }

        /// <summary>
        /// Casts the main page's Detail to a TabbedPage whose children are NavigationPages; First
        /// throws when no tab has the given root page type.
        /// </summary>
        private static TModel Model<TModel, TPage>(MainPage main) where TPage : Page =>
            OnMain(() => (TModel)((TabbedPage)main.Detail).Children.Select(t => ((NavigationPage)t).RootPage).OfType<TPage>().First().BindingContext);

        /// <summary>
        /// The title includes the badge count in parentheses, for example "My tasks (1)" with one
        /// task.
        /// </summary>
        private static string TabTitle<TPage>(MainPage main) =>
            OnMain(() => ((TabbedPage)main.Detail).Children.First(t => ((NavigationPage)t).RootPage is TPage).Title);

        [Fact]
        public void MyTasksShowsTheServersTasksWithTheirCount() => InOwnProcess(async () =>
        {
            var main = await LogIn();
            var model = Model<MyTasksPageModel, MyTasksPage>(main);
            // TileCellViewModels is null until the first load, hence the null-conditional check
            // compared with true.
            await WaitFor(() => model.TileCellViewModels?.Any() == true, "task tiles");
            var tile = Assert.Single(model.TileCellViewModels);
            Assert.Equal("My open inspections", tile.ListViewName);
            Assert.Contains(tile.TileFieldModels, f => f.Value == "Warehouse roof");
            await WaitFor(() => TabTitle<MyTasksPage>(main) == "My tasks (1)", "the badge count");
        });

        [Fact]
        public void ATaskIsOpenedChangedAndSavedBack() => InOwnProcess(async () =>
        {
            var model = Model<MyTasksPageModel, MyTasksPage>(await LogIn());
            await WaitFor(() => model.TileCellViewModels?.Any() == true, "task tiles");
            // Opens the only task tile, waits until the form has fields, and returns a lookup by
            // component field id; Single throws when an id is missing or appears twice.
            async Task<Func<string, BaseFieldModel>> Open()
            {
                OnMain(() => model.SelectedRecord = model.TileCellViewModels.Single());
                var shown = await WaitForPage<FormPage>();
                await WaitFor(() => OnMain(() => shown.Model.Sections.SelectMany(s => s.Fields).Any()), "the record's values");
                // The field list is read once, so each lookup searches this snapshot of the opened
                // form.
                var fields = OnMain(() => shown.Model.Sections.SelectMany(s => s.Fields).ToList());
                return id => fields.Single(f => f.RecordValue.ComponentFieldId == id);
            }
            // Reads the record's "values" object from the server's form REST call, so the checks
            // see what the server stored and not what the app holds.
            async Task<JToken> ServerValues() => JObject.Parse(await Client().GetStringAsync(_server + "/rest/roam/form/F_INSPECT?objInstanceId=F_INSPECT_0001"))["values"];

            // Changed, then closed with the back key and discarded: the server's record stays as it was.
            var title = (TextFieldModel)(await Open())("INS_TITLE");
            OnMain(() => { title.TextValue = "Discarded"; title.Save(); return 0; });
            // Answers Yes to the discard question and null to any other prompt.
            Answer((t, message, buttons) => message == AppResources.DiscardChangesQuestion ? AppResources.Yes : null);
            OnMain(() => { ActivityHost.Current.OnBackPressed(); return 0; });
            await WaitFor(() => !(ShownPage() is FormPage), "the discarded form to close");
            Assert.Equal("Warehouse roof", (string)(await ServerValues())["INS_TITLE"]);

            var field = await Open();
            // The page is kept so that its model can be saved after the edit.
            var page = (FormPage)ShownPage();
            title = (TextFieldModel)field("INS_TITLE");
            Assert.Equal("Warehouse roof", OnMain(() => title.TextValue));
            Assert.Equal(new DateTime(2024, 5, 6), OnMain(() => ((DateFieldModel)field("INS_DATE")).DateValue));
            Assert.Equal("Open", OnMain(() => field("INS_STATUS").FormDisplayValue));
            Assert.Equal("INS-0001", OnMain(() => field("INS_REF").FormDisplayValue));
            // The reference field must be read-only while the title stays editable.
            Assert.False(OnMain(() => field("INS_REF").ElementEditable()));
            Assert.True(OnMain(() => title.ElementEditable()));

            OnMain(() => { title.TextValue = "Warehouse roof and gutters"; title.Save(); return 0; });
            // The save is awaited, and the server is read only after an upload history item
            // appears, so the REST read does not run ahead of the upload.
            await OnMain(() => page.Model.SaveForm(null, false));
            await WaitFor(() => App.DB.GetAllUploadHistoryItems().Any(), "the upload");
            var saved = await ServerValues();
            Assert.Equal("Warehouse roof and gutters", (string)saved["INS_TITLE"]);
            // The reference must be unchanged, and the status is read from the enumValue of its
            // nested object.
            Assert.Equal(("INS-0001", "OPENSTS_1"), ((string)saved["INS_REF"], (string)saved["INS_STATUS"]["enumValue"]));
        });

        [Fact]
        public void OfflineMyTasksShowsTheRecordsOnThisDevice() => InOwnProcess(async () =>
        {
            var model = Model<MyTasksPageModel, MyTasksPage>(await LogIn());
            await WaitFor(() => model.TileCellViewModels?.Any() == true, "task tiles");
            // Points the repository at a local address and creates an F_SITE record marked in
            // progress, so the refresh finds only this device's record.
            var record = OnMain(() =>
            {
                var repository = App.IocContainer.Resolve<IRepository>();
                repository.UpdateServerUrl("http://127.0.0.1:9");
                var local = repository.NewRecord(repository.GetForm("F_SITE"), null);
                local.Status = (int)RecordStatus.InProgress;
                repository.Update(local);
                return local;
            });

            OnMain(() => { model.RefreshCommand.Execute(null); return 0; });
            // The refresh must leave the model offline and list exactly one tile, the one for the
            // local record.
            await WaitFor(() => !model.IsOnline && model.TileCellViewModels.Count() == 1 && model.TileCellViewModels.Single().RecordId == record.Id,
                "the tile of the record on this device");
        });

        [Fact]
        public void LocationAwareShowsNearbyRecordsWithDistancesAndPins() => InOwnProcess(async () =>
        {
            var main = await LogIn();
            OnMain(() => { main.SetCurrentTab<LocationAwarePage>(); return 0; });
            var model = Model<LocationAwarePageModel, LocationAwarePage>(main);
            // Two nearby sites must be listed once the tab has loaded.
            await WaitFor(() => model.TileCellViewModels?.Count() == 2, "two nearby sites");
            var distance = model.TileCellViewModels.First().TileFieldModels.Last();
            // The last field of the first tile is the distance; its number before the unit must be
            // 0.
            Assert.Equal((AppResources.Distance, "0"), (distance.Label, distance.Value.Split(' ')[0]));
            // Only the end of the title is checked, so the tab's own name does not matter.
            await WaitFor(() => TabTitle<LocationAwarePage>(main).EndsWith("(2)"), "the badge count");

            OnMain(() => { model.ShowMapCommand.Execute(null); return 0; });
            var mapPage = await WaitForPage<LocationAwareMapPage>();
            var map = OnMain(() => (LocationAwareMap)mapPage.Content);
            Assert.Equal(2, OnMain(() => map.Pins.Count));
            // The map must have a visible region once it is shown.
            Assert.NotNull(OnMain(() => map.VisibleRegion));

            // Clicking the first pin must open the form of that site's record.
            OnMain(() => { map.SendPinClicked(map.Pins[0]); return 0; });
            var formPage = await WaitForPage<FormPage>();
            Assert.Equal("F_SITE_0001", OnMain(() => formPage.Model.RecordData.ServerId));
        });
    }
}
