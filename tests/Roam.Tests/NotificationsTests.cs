/*
 * Checks the notifications tab, a notification's details page and the handling of tapped push
 * notifications after logging in with a set-up link. The list test checks the order of items, the
 * unread badge, the details page, and opening a record from a notification. Each notification
 * opened this way must then be marked read on the server. The push test delivers intents that
 * carry notification, form and record ids, and checks which page each intent opens and how the
 * back key closes them. It ends by tapping a local notification for an offline validation failure.
 * GetNotification reads a notification's state from the server's REST call.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Autofac;
using Newtonsoft.Json.Linq;
using Roam.Droid.Notifications;
using Roam.Notifications;
using Roam.View.Pages;
using Roam.View.Pages.MyTasks;
using Roam.View.Pages.Notifications;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// The notifications tab, a notification's details and a tapped push notification, against the server stand-in.
    /// </summary>
    public class NotificationsTests : AppTest
    {
        /// <summary>
        /// Three notifications must be listed newest first, and the unread count of two must show
        /// in the tab title.
        /// </summary>
        [Fact]
        public void NotificationsAreListedAndOpenedAndMarkedRead() => InOwnProcess(async () =>
        {
            var server = await LogIn();
            OnMain(() => { ((MainPage)Application.Current.MainPage).SetCurrentTab<NotificationsPage>(); return 0; });
            var page = await WaitForPage<NotificationsPage>();
            var model = (NotificationsPageModel)page.BindingContext;
            await WaitFor(() => OnMain(() => model.Notifications.Count) == 3, "the three notifications");
            var items = OnMain(() => model.Notifications.ToArray());
            Assert.Equal(new[] { "NOTE_3", "NOTE_1", "NOTE_2" }, items.Select(n => n.NotificationId));
            Assert.Equal("Inspection", items[1].FormName);
            // The badge is on the title of the page's parent, not of the page itself.
            await WaitFor(() => OnMain(() => ((Page)page.Parent).Title) == AppResources.Notifications + " (2)", "the unread badge");


            // Selecting the first item must open its details and mark it read on the server.
            OnMain(() => model.SelectedNotification = items[0]);
            var details = await WaitForPage<NotificationDetailsPage>();
            Assert.Equal("Maintenance", OnMain(() => ((NotificationDetailsPageModel)details.BindingContext).Title));
            await WaitFor(() => (bool)GetNotification(server, "NOTE_3")["isRead"], "NOTE_3 read on the server");

            // The pop is not awaited here; the wait for NotificationsPage that follows covers it.
            OnMain(() => { Application.Current.MainPage.Navigation.PopModalAsync(); return 0; });
            await WaitForPage<NotificationsPage>();
            // The second item is opened through the command, and its details must offer exactly
            // one action, which opens the related record.
            OnMain(() => { model.ShowNotificationDetailsCommand.Execute(items[1]); return 0; });
            details = await WaitForPage<NotificationDetailsPage>();
            var detailsModel = (NotificationDetailsPageModel)details.BindingContext;
            Assert.Single(OnMain(() => detailsModel.ActionButtons));
            OnMain(() => { detailsModel.OpenRecordCommand.Execute(null); return 0; });
            var form = await WaitForPage<FormPage>();
            Assert.Equal("F_INSPECT_0001", OnMain(() => form.Model.RecordData.ServerId));
            await WaitFor(() => (bool)GetNotification(server, "NOTE_1")["isRead"], "NOTE_1 read on the server");
        });

        [Fact]
        public void PushNotificationOpensItsRecordOrItsDetails() => InOwnProcess(async () =>
        {
            var server = await LogIn();
            await QrRoutingTests.ShowSearchTab();
            // An intent with a notification id, a form id and a record id must open that record's
            // form and mark the notification read.
            ActivityHost.Deliver(new Intent(Intent.ActionMain)
                .PutExtra(PushNotificationKeys.NotificationId, "NOTE_1")
                .PutExtra(PushNotificationKeys.FormId, "F_INSPECT")
                .PutExtra(PushNotificationKeys.RecordId, "F_INSPECT_0001"));
            var form = await WaitForPage<FormPage>();
            Assert.Equal("F_INSPECT_0001", OnMain(() => form.Model.RecordData.ServerId));
            await WaitFor(() => (bool)GetNotification(server, "NOTE_1")["isRead"], "NOTE_1 read on the server");

            await OnMain(() => Application.Current.MainPage.Navigation.PopModalAsync());
            // With only a notification id, the list opens and the details sit in the modal stack.
            ActivityHost.Deliver(new Intent(Intent.ActionMain).PutExtra(PushNotificationKeys.NotificationId, "NOTE_3"));
            await WaitForPage<NotificationsPage>();
            var details = OnMain(() => Application.Current.MainPage.Navigation.ModalStack.OfType<NotificationDetailsPage>().Single());
            await WaitFor(() => OnMain(() => ((NotificationDetailsPageModel)details.BindingContext).Title) == "Maintenance", "the details");

            // The back key closes the list, then the details under it.
            OnMain(() => { ActivityHost.Current.OnBackPressed(); return 0; });
            await WaitForPage<NotificationDetailsPage>();
            OnMain(() => { ActivityHost.Current.OnBackPressed(); return 0; });
            await WaitFor(() => OnMain(() => !Application.Current.MainPage.Navigation.ModalStack.Any()), "the details to close");

            // Tapping the notification of an offline validation failure opens My tasks.
            OnMain(() => { App.IocContainer.Resolve<ILocalNotificationService>().Show("Upload", "Refused", 1, new ExtraNotificationData { IsOfflineValidationError = true }); return 0; });
            // Finds the shown notification with id 1 and sends its content intent, as a tap on it
            // would.
            var manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
            manager.GetActiveNotifications().Single(n => n.Id == 1).Notification.ContentIntent.Send();
            await WaitForPage<MyTasksPage>();
        });

        /// <summary>
        /// Logs alice in through a set-up link and waits for the main page.
        /// </summary>
        internal static async Task<string> LogIn()
        {
            // Returns the server URL so the tests can query notification state on it.
            var server = StartServer();
            await StartLoggedIn(server);
            return server;
        }

        /// <summary>
        /// Blocks on .Result for the REST reply; a new client is made for each call and disposed
        /// after it.
        /// </summary>
        private static JObject GetNotification(string server, string id)
        {
            using (var client = Client())
            {
                return JObject.Parse(client.GetStringAsync($"{server}/rest/roam/systemNotification?notificationId={id}").Result);
            }
        }
    }
}
