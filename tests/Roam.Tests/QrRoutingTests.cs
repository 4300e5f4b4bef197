using System;
using System.Linq;
using System.Threading.Tasks;
using Roam.View.Pages;
using Roam.View.Pages.RecordSearchPage;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// The search tab's QR item: scanned new and open links, a link to no searchable form and a code
    /// that is no link.
    /// </summary>
    public class QrRoutingTests : AppTest
    {
        [Fact]
        public void ScannedLinksOpenNewAndExistingRecords() => InOwnProcess(async () =>
        {
            await NotificationsTests.LogIn();
            var page = await ShowSearchTab();

            var form = await Scan(page, "alvovex-roam://new/F_SITE?SITE_REGION=REGIONS_2&SITE_STATUS=STATUSX_2");
            var fields = App.DB.GetFields("F_SITE").ToList();
            Assert.Equal("REGIONS_2", OnMain(() => form.Model.RecordData.GetValueForField(fields.Single(f => f.ComponentFieldId == "SITE_REGION")).Value));
            Assert.Equal("STATUSX_2", OnMain(() => form.Model.RecordData.GetValueForField(fields.Single(f => f.ComponentFieldId == "SITE_STATUS")).Value));

            // A matrix takes one value; a link giving it two gets the alert and the form still opens.
            await Scan(page, "alvovex-roam://new/F_INSPECT?INS_RISK=RISKRES_1&INS_RISK=RISKRES_4");
            Assert.Contains(Alerts, a => a.Message == string.Format(AppResources.CannotSetMultipleValues, "INS_RISK"));

            form = await Scan(page, "alvovex-roam://open/F_SITE?UniqueId=F_SITE_0002");
            Assert.Equal("F_SITE_0002", OnMain(() => form.Model.RecordData.ServerId));
            form = await Scan(page, "alvovex-roam://open/F_SITE?SITE_CODE=SIT-0003");
            Assert.Equal("F_SITE_0003", OnMain(() => form.Model.RecordData.ServerId));
            // The server no longer holds this record's signature: the record opens without it.
            form = await Scan(page, "alvovex-roam://open/F_INSPECT?UniqueId=F_INSPECT_0002");
            Assert.Equal("F_INSPECT_0002", OnMain(() => form.Model.RecordData.ServerId));

            await CloseRecord();
            // A link to no searchable form, and a code that is no link, each get the alert.
            foreach (var code in new[] { "alvovex-roam://open/F_NONE?UniqueId=1", "Site 12" })
            {
                var shown = Alerts.Count(a => a.Message == AppResources.SearchNoResults);
                Environment.SetEnvironmentVariable("ROAM_QRCODE", code);
                OnMain(() => { page.GetToolbarItems()[0].OnTapCommand.Execute(null); return 0; });
                await WaitFor(() => Alerts.Count(a => a.Message == AppResources.SearchNoResults) > shown, "the bad link alert", 20);
            }
        });

        internal static async Task<SearchPage> ShowSearchTab()
        {
            OnMain(() => { ((MainPage)Application.Current.MainPage).SetCurrentTab<SearchPage>(); return 0; });
            return await WaitForPage<SearchPage>();
        }

        private static async Task CloseRecord()
        {
            OnMain(() => Application.Current.MainPage.Navigation.ModalStack.Any() ? Application.Current.MainPage.Navigation.PopModalAsync(false) : null);
            await WaitForPage<SearchPage>();
        }

        /// <summary>
        /// Closes any open record, scans the link with the QR item and waits for the record it opens.
        /// </summary>
        private static async Task<FormPage> Scan(SearchPage page, string link)
        {
            await CloseRecord();
            Environment.SetEnvironmentVariable("ROAM_QRCODE", link);
            OnMain(() => { page.GetToolbarItems()[0].OnTapCommand.Execute(null); return 0; });
            return await WaitForPage<FormPage>();
        }
    }
}
