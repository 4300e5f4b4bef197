using System;
using System.Linq;
using Android.App;
using Android.Content;
using Newtonsoft.Json.Linq;
using Roam.Data.Model;
using Roam.Droid.Notifications;
using Roam.View.Pages;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Date;
using Roam.View.Pages.Fields.Text;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// A record the server holds, opened from a push notification, shown with its values, changed and saved back.
    /// </summary>
    public class ServerRecordTests : AppTest
    {
        [Fact]
        public void ServerRecordIsShownChangedAndSavedBack() => InOwnProcess(async () =>
        {
            var server = await NotificationsTests.LogIn();
            await QrRoutingTests.ShowSearchTab();
            ActivityHost.Deliver(new Intent(Intent.ActionMain)
                .PutExtra(PushNotificationKeys.NotificationId, "NOTE_1")
                .PutExtra(PushNotificationKeys.FormId, "F_INSPECT")
                .PutExtra(PushNotificationKeys.RecordId, "F_INSPECT_0001"));
            var page = await WaitForPage<FormPage>();
            await WaitFor(() => OnMain(() => page.Model.Sections.SelectMany(s => s.Fields).Any()), "the record's values");
            var fields = OnMain(() => page.Model.Sections.SelectMany(s => s.Fields).ToList());
            BaseFieldModel Field(string id) => fields.Single(f => f.RecordValue.ComponentFieldId == id);

            var title = (TextFieldModel)Field("INS_TITLE");
            Assert.Equal("Warehouse roof", OnMain(() => title.TextValue));
            Assert.Equal(new DateTime(2024, 5, 6), OnMain(() => ((DateFieldModel)Field("INS_DATE")).DateValue));
            Assert.Equal("Open", OnMain(() => Field("INS_STATUS").FormDisplayValue));
            Assert.Equal("INS-0001", OnMain(() => Field("INS_REF").FormDisplayValue));
            Assert.False(OnMain(() => Field("INS_REF").ElementEditable()));
            Assert.True(OnMain(() => title.ElementEditable()));

            OnMain(() => { title.TextValue = "Warehouse roof and gutters"; title.Save(); return 0; });
            await OnMain(() => page.Model.SaveForm(null, false));
            await WaitFor(() => !(ShownPage() is FormPage), "the saved record to close");
            Assert.True(OnMain(() => page.Model.RecordData.IsOnlineRecord && page.Model.RecordData.Status == (int)RecordStatus.Uploaded));

            using (var client = Client())
            {
                var values = JObject.Parse(await client.GetStringAsync($"{server}/rest/roam/form/F_INSPECT?objInstanceId=F_INSPECT_0001"))["values"];
                Assert.Equal("Warehouse roof and gutters", (string)values["INS_TITLE"]);
                Assert.Equal(("INS-0001", "OPENSTS_1"), ((string)values["INS_REF"], (string)values["INS_STATUS"]["enumValue"]));
            }
        });
    }
}
